/*
 * v2.0 host record with the host uuid, nullable CPU core and socket counts, the hypervisor address
 * and the maintenance-mode flag. The nullable fields stay null when the JSON omits them.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models.V2
{
    public class HostInfoDtoV2
    {
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; } = null!;

        [JsonPropertyName("num_cpu_cores")]
        public int? NumCpuCores { get; set; }

        [JsonPropertyName("num_cpu_sockets")]
        public int? NumCpuSockets { get; set; }

        [JsonPropertyName("hypervisor_address")]
        public string? HypervisorAddress { get; set; }

        [JsonPropertyName("host_in_maintenance_mode")]
        public bool? HostInMaintenanceMode { get; set; }
    }
}
