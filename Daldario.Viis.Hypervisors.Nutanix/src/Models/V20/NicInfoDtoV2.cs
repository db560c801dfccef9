/*
 * One NIC of a VM from the v2.0 API. NutanixVirtualMachine looks up network_uuid among known
 * networks and collects the non-null ip_address values.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models.V20;

public class NicInfoDtoV2
{
    [JsonPropertyName("network_uuid")]
    public string NetworkUuid { get; set; }

    [JsonPropertyName("mac_address")]
    public string MacAddress { get; set; }

    [JsonPropertyName("ip_address")]
    public string IpAddress { get; set; }
}
