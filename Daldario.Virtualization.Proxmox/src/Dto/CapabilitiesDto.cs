/*
 * Maps each scope to privilege names with integer flags, and HasPermission counts a privilege only
 * when its value is exactly 1.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Proxmox.Dto;

public class CapabilitiesDto
{
    [JsonPropertyName("dc")]
    public Dictionary<string, int> Datacenter { get; set; }

    [JsonPropertyName("nodes")]
    public Dictionary<string, int> Nodes { get; set; }

    [JsonPropertyName("vms")]
    public Dictionary<string, int> Vms { get; set; }
}
