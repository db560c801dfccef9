/*
 * Version list response that maps the JSON "versions" array onto Items, plus a small DTO carrying
 * a file item's device ID.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class VersionListResultDto : ResultDtoBase<VersionDto>
    {
        [JsonPropertyName("versions")]
        public override VersionDto[]? Items { get; set; }
    }

    public class FileItemDto
    {
        [JsonPropertyName("deviceId")]
        public string? DeviceId { get; set; }
    }
}
