/*
 * One node network interface, and the facade takes the host address from the first one with a
 * non-null Address.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Proxmox.Dto;

public class NodeNetworkInterfaceDto
{
    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("active")]
    public int? Active { get; set; }

    [JsonPropertyName("address")]
    public string Address { get; set; }
}
