/*
 * An API version record; Version defaults to empty when the field is absent.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class VersionDto
    {
        [JsonPropertyName("version")]
        public string Version { get; set; } = string.Empty;
    }
}
