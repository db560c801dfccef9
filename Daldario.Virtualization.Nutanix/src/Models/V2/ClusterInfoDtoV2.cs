/*
 * v2.0 cluster record reading only the nullable version string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models.V2
{
    public class ClusterInfoDtoV2
    {
        [JsonPropertyName("version")]
        public string? Version { get; set; }
    }
}
