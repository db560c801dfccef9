/*
 * Guest OS options; OsVersion is non-nullable, so a missing osVersion deserialises as 0.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.VmConfig
{
    public class VmOsOptionsDto
    {
        [JsonPropertyName("osType")]
        public string? OsType { get; set; }

        [JsonPropertyName("osVersion")]
        public int OsVersion { get; set; }
    }
}
