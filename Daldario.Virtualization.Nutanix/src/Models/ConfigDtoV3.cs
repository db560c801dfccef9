/*
 * JSON model wrapping the build object inside v3 resources.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models
{
    public class ConfigDtoV3
    {
        [JsonPropertyName("build")]
        public BuildDtoV3 Build { get; set; } = null!;
    }
}
