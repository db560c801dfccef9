/*
 * Node status reply, where KVersion becomes the host OS version, PveVersion its infrastructure
 * version, and CpuInfo may be null.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Proxmox.Dto;

public class NodeStatusDto
{
    [JsonPropertyName("cpuinfo")]
    public CpuInfoDto CpuInfo { get; set; }

    [JsonPropertyName("pveversion")]
    public string PveVersion { get; set; }

    [JsonPropertyName("kversion")]
    public string KVersion { get; set; }
}
