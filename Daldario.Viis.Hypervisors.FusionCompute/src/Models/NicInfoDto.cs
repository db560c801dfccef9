/*
 * One VM network interface: its typed URN, IP and MAC strings, and the port group it connects to.
 * FcVirtualMachine reads these to build adapters and list addresses.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class NicInfoDto : ObjectInfoBase<NicUrn>
    {
        [JsonPropertyName("ip")]
        public string? Ip { get; set; }

        [JsonPropertyName("mac")]
        public string? Mac { get; set; }

        [JsonPropertyName("portGroupUrn")]
        public PortGroupUrn? PortGroupUrn { get; set; }
    }
}
