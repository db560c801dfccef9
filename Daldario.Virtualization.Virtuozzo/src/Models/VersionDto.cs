/*
 * Server version: build and release, joined as release/build in the root inventory object.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class VersionDto
{
    [JsonPropertyName("build")]
    public string Build { get; set; } = null!;

    [JsonPropertyName("release")]
    public string Release { get; set; } = null!;
}
