/*
 * Hypervisor listing plus CPU info, whose topology object reads nullable socket and core counts,
 * so missing values stay null.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class HypervisorsDetailsListDto
{
    [JsonPropertyName("hypervisors")]
    public HypervisorDetailsDto[] Hypervisors { get; set; }
}

public class CpuInfoDto
{
    [JsonPropertyName("topology")]
    public TopologyDto Topology { get; set; }
}

public class TopologyDto
{
    [JsonPropertyName("sockets")]
    public int? Sockets { get; set; }

    /// <summary>
    /// The JSON "cores" member is stored under CoresPerSocket.
    /// </summary>
    [JsonPropertyName("cores")]
    public int? CoresPerSocket { get; set; }
}
