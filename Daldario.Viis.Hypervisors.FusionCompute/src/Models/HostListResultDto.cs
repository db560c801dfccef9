/*
 * Host list response that maps the JSON "hosts" array onto the shared Items property.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class HostListResultDto : ResultDtoBase<HostInfoDto>
    {
        [JsonPropertyName("hosts")]
        public override HostInfoDto[]? Items { get; set; }
    }
}
