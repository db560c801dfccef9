/*
 * Host statistics response whose memory figures sit under the JSON "memResource" object.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class HostStatisticsDto
    {
        [JsonPropertyName("memResource")]
        public MemoryStatisticsDto? MemResource { get; set; }
    }
}
