/*
 * Port group list response that maps the JSON "portGroups" array onto Items.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class PortGroupListResultDto : ResultDtoBase<PortGroupInfoDto>
    {
        [JsonPropertyName("portGroups")]
        public override PortGroupInfoDto[]? Items { get; set; }
    }
}
