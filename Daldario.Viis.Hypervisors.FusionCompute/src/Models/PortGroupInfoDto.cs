/*
 * Port group details: the typed URN inherited from ObjectInfoBase plus the display name, used to
 * build FcVirtualNetwork.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class PortGroupInfoDto : ObjectInfoBase<PortGroupUrn>
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }
    }
}
