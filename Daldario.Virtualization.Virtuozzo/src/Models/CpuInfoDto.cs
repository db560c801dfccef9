/*
 * CPU counts of a node; either one may be absent and stay null.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class CpuInfoDto
{
    [JsonPropertyName("cores")]
    public int? Cores { get; set; }

    [JsonPropertyName("sockets")]
    public int? Sockets { get; set; }
}
