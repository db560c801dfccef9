using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;
using Daldario.Viis.Hypervisors.FusionCompute.Models.VmConfig;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class VmInfoDto : ObjectInfoBase<VmUrn>
    {
        [JsonPropertyName("uuid")]
        public string? Uuid { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// Power status such as "running" or "stopped".
        /// </summary>
        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("vmConfig")]
        public VmConfigDto? VmConfig { get; set; }

        /// <summary>
        /// "empty" once no tools image is mounted.
        /// </summary>
        [JsonPropertyName("toolInstallStatus")]
        public string? ToolInstallStatus { get; set; }

        /// <summary>
        /// Empty until the guest tools run.
        /// </summary>
        [JsonPropertyName("toolsVersion")]
        public string? ToolsVersion { get; set; }
    }
}
