/*
 * Network record from the v2.0 API. NutanixVirtualNetwork classifies it from ip_config: a null
 * network_address means unmanaged, and a non-empty pool list means DHCP.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models.V20;

public class NetworkDtoV2
{
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("ip_config")]
    public IpConfigDtoV2 IpConfig { get; set; }

    public class IpConfigDtoV2
    {
        [JsonPropertyName("network_address")]
        public string NetworkAddress { get; set; }

        [JsonPropertyName("pool")]
        public IList<IpPoolDtoV2> PoolList { get; set; }

        /// <summary>
        /// No fields are mapped because only whether the pool list has entries is used.
        /// </summary>
        public class IpPoolDtoV2
        {
        }
    }
}
