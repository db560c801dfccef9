using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class ServerLeaseInfoDto
    {
        /// <summary>
        /// "ready" once the upload targets can be used.
        /// </summary>
        [JsonPropertyName("state")]
        public string? State { get; set; }

        [JsonPropertyName("serverLeaseInfos")]
        public ServerLeaseUrlDto[]? ServerLeaseInfos { get; set; }
    }
}
