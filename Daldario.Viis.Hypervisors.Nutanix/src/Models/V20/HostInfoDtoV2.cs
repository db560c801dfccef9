/*
 * Host record from the v2.0 API, covering identity, owning cluster, memory capacity, memory-usage
 * stats and the maintenance flag. Numeric and boolean fields are nullable, so absent JSON values
 * stay null instead of defaulting to zero or false.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models.V20;

public class HostInfoDtoV2
{
    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("memory_capacity_in_bytes")]
    public long? MemoryCapacityInBytes { get; set; }

    [JsonPropertyName("cluster_uuid")]
    public string ClusterUuid { get; set; }

    [JsonPropertyName("stats")]
    public StatsDtoV2 Stats { get; set; }

    [JsonPropertyName("host_in_maintenance_mode")]
    public bool? HostInMaintenanceMode { get; set; }

    public class StatsDtoV2
    {
        [JsonPropertyName("hypervisor_memory_usage_ppm")]
        public long? HypervisorMemoryUsagePpm { get; set; }
    }
}
