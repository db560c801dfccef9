/*
 * Site list response that maps the JSON "sites" array onto Items.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class SiteListResultDto : ResultDtoBase<SiteInfoDto>
    {
        [JsonPropertyName("sites")]
        public override SiteInfoDto[]? Items { get; set; }
    }
}
