/*
 * Node entry from the node list; the facade turns each ONLINE node into a host, using ip_address,
 * os, virt_product and the CPU counts.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class NodeInfoDto
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = null!;

    [JsonPropertyName("node_id")]
    public int NodeId { get; set; }

    /// <summary>
    /// Null for a node outside any cluster; its host is then parented by the root.
    /// </summary>
    [JsonPropertyName("cluster_id")]
    public int? ClusterId { get; set; }

    [JsonPropertyName("virt_product")]
    public string VirtProduct { get; set; } = null!;

    [JsonPropertyName("ip_address")]
    public string IpAddress { get; set; } = null!;

    [JsonPropertyName("os")]
    public string Os { get; set; } = null!;

    [JsonPropertyName("hw_info")]
    public NodeHardwareInfoDto HwInfo { get; set; } = null!;

    [JsonPropertyName("status")]
    public string Status { get; set; } = null!;
}
