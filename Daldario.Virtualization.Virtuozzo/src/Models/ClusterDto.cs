/*
 * Cluster entry from the cluster list, mapped from the JSON name and cluster_id.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class ClusterDto
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = null!;

    [JsonPropertyName("cluster_id")]
    public int ClusterId { get; set; }
}
