/*
 * Node CPU topology, where either count may be absent, so both are nullable.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Proxmox.Dto;

public class CpuInfoDto
{
    [JsonPropertyName("sockets")]
    public int? Sockets { get; set; }

    [JsonPropertyName("cores")]
    public int? Cores { get; set; }
}
