using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models
{
    /// <summary>
    /// Status of a v3 cluster: its name and the resources that carry the build version.
    /// </summary>
    public class ClusterStatusDto
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("resources")]
        public ResourcesDtoV3? Resources { get; set; }
    }
}
