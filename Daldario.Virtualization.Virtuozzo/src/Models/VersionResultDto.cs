/*
 * Envelope for the version call; the result is read from version.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class VersionResultDto : ResultDtoBase<VersionDto>
{
    [JsonPropertyName("version")]
    public override VersionDto Result { get; set; } = null!;
}
