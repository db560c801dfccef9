/*
 * Reply of /version, where Release feeds the minimum-version check and all three fields form the
 * root's version string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Proxmox.Dto;

public class VersionDto
{
    [JsonPropertyName("repoid")]
    public string Repoid { get; set; }

    [JsonPropertyName("release")]
    public string Release { get; set; }

    [JsonPropertyName("version")]
    public string Version { get; set; }
}
