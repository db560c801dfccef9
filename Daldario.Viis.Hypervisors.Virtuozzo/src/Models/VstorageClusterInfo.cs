using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents information about <see cref="VstorageClusterInfoDto"/>.
    /// </summary>
    public class VstorageClusterInfoResultDto : ResultDtoBase<VstorageClusterInfoDto>
    {
        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        [JsonPropertyName("vstorage_cluster_info")]
        public override VstorageClusterInfoDto Result { get; set; } = null!;
    }

    /// <summary>
    /// Represents vStorage cluster info.
    /// </summary>
    public class VstorageClusterInfoDto
    {
        /// <summary>
        /// vStorage cluster statistics.
        /// </summary>
        public class StatsDto
        {
            /// <summary>
            /// Represents information about cluster.
            /// </summary>
            public class ClusterDto
            {
                /// <summary>
                /// Represents information about space.
                /// </summary>
                public class SpaceDto
                {
                    /// <summary>
                    /// Gets or sets the amount of disk space in bytes that can be allocated in this vStorage cluster.
                    /// </summary>
                    [JsonPropertyName("allocatable")]
                    public long? Allocatable { get; set; }
                }

                /// <summary>
                /// Gets or sets information about space in this vStorage cluster.
                /// </summary>
                [JsonPropertyName("space")]
                public SpaceDto Space { get; set; } = null!;

                /// <summary>
                /// Gets or sets the name of this vStorage cluster.
                /// </summary>
                [JsonPropertyName("cluster_name")]
                public string ClusterName { get; set; } = null!;
            }

            /// <summary>
            /// Gets or sets information about this vStorage cluster.
            /// </summary>
            [JsonPropertyName("cluster")]
            public ClusterDto Cluster { get; set; } = null!;
        }

        /// <summary>
        /// Gets or sets statistics of vStorage managed by this Virtuozzo node.
        /// </summary>
        [JsonPropertyName("stats")]
        public StatsDto Stats { get; set; } = null!;
    }
}
