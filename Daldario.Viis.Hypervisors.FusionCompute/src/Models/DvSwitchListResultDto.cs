/*
 * Distributed switch list response; maps the JSON "dvSwitchs" array, spelled exactly as in the
 * JSON, onto Items.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class DvSwitchListResultDto : ResultDtoBase<DvSwitchInfoDto>
    {
        [JsonPropertyName("dvSwitchs")]
        public override DvSwitchInfoDto[]? Items { get; set; }
    }
}
