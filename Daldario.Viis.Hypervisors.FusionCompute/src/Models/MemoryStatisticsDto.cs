/*
 * Host memory figures in megabytes; both are nullable, so a missing JSON field deserialises as
 * null rather than zero.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class MemoryStatisticsDto
    {
        [JsonPropertyName("realtimeUsedSizeMB")]
        public int? RealtimeUsedSizeMb { get; set; }

        [JsonPropertyName("totalSizeMB")]
        public int? TotalSizeMb { get; set; }
    }
}
