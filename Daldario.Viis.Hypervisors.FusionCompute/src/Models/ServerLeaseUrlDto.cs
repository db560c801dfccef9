/*
 * Single-field response holding the URL of a server lease.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class ServerLeaseUrlDto
    {
        [JsonPropertyName("url")]
        public string? Url { get; set; }
    }
}
