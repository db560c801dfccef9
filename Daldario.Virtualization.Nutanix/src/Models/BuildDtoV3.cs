/*
 * JSON model holding the build version string inside a v3 config.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models
{
    public class BuildDtoV3
    {
        [JsonPropertyName("version")]
        public string Version { get; set; } = null!;
    }
}
