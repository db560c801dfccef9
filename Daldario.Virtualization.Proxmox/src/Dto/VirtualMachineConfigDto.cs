/*
 * VM config reply, of which only smbios1 is read, for the BIOS UUID.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Proxmox.Dto;

public class VirtualMachineConfigDto
{
    [JsonPropertyName("smbios1")]
    public string Smbios1 { get; set; }
}
