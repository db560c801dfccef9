/*
 * Hardware section of a node, holding only its CPU counts.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class NodeHardwareInfoDto
{
    [JsonPropertyName("cpu")]
    public CpuInfoDto Cpu { get; set; } = null!;
}
