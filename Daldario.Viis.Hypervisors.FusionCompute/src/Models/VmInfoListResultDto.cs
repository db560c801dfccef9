/*
 * VM list response that maps the JSON "vms" array onto the Items property inherited from
 * ResultDtoBase.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;
using Daldario.Viis.Hypervisors.FusionCompute.Models.VmConfig;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class VmInfoListResultDto : ResultDtoBase<VmInfoDto>
    {
        [JsonPropertyName("vms")]
        public override VmInfoDto[]? Items { get; set; }
    }
}
