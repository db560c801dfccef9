/*
 * VM high-availability and fault-handling properties; both flags are non-nullable and read as
 * false when absent from the JSON.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.VmConfig
{
    public class VmPropertiesDto
    {
        [JsonPropertyName("isEnableHa")]
        public bool IsEnableHa { get; set; }

        [JsonPropertyName("reoverByHost")]
        public bool ReoverByHost { get; set; }

        [JsonPropertyName("vmFaultProcess")]
        public string? VmFaultProcess { get; set; }
    }
}
