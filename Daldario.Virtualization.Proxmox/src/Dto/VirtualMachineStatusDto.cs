/*
 * One QEMU machine from a node listing, whose VmId is joined to the node name for its inventory
 * id.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Proxmox.Dto;

public class VirtualMachineStatusDto
{
    [JsonPropertyName("name")]
    public string Name { get; set; }
    
    [JsonPropertyName("vmid")]
    public long VmId { get; set; }
}
