/*
 * Models a v3 host entity. Its status holds resources and an optional cluster reference. The
 * resources hold the hypervisor IP and nullable CPU socket and core counts. The nested types are
 * named ResourcesDto and HypervisorDto, and the name ResourcesDto also appears in VmsDto.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models
{
    public class HostInfoDtoV3 : EntityDtoBaseV3<HostStatusDtoV3>
    {
    }

    public class HostStatusDtoV3
    {
        [JsonPropertyName("resources")]
        public ResourcesDto Resources { get; set; } = null!;

        /// <summary>
        /// Nullable, so hosts whose JSON lacks cluster_reference leave it null.
        /// </summary>
        [JsonPropertyName("cluster_reference")]
        public EntityReferenceDtoV3? ClusterReference { get; set; }

        public class ResourcesDto
        {
            [JsonPropertyName("hypervisor")]
            public HypervisorDto Hypervisor { get; set; } = null!;

            /// <summary>
            /// Nullable counts stay null when the field is absent rather than becoming zero.
            /// </summary>
            [JsonPropertyName("num_cpu_sockets")]
            public int? NumCpuSockets { get; set; }

            [JsonPropertyName("num_cpu_cores")]
            public int? NumCpuCores { get; set; }

            public class HypervisorDto
            {
                [JsonPropertyName("ip")]
                public string Ip { get; set; } = null!;
            }
        }
    }
}
