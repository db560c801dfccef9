/*
 * JSON model wrapping a v3 config object under "config".
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models
{
    public class ResourcesDtoV3
    {
        [JsonPropertyName("config")]
        public ConfigDtoV3 Config { get; set; } = null!;
    }
}
