/*
 * A site record from the API's JSON; FcSession uses only its URN, to list the site's hosts.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class SiteInfoDto : ObjectInfoBase<SiteUrn>
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// "normal" for a site in service.
        /// </summary>
        [JsonPropertyName("status")]
        public string? Status { get; set; }
    }
}
