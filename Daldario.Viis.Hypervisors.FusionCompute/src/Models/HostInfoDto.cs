/*
 * A host record from the API's JSON. FcHost takes its identity from the UUID and URN, its display
 * name from the name or the IP, and its state from the status and the maintenance flag.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class HostInfoDto : ObjectInfoBase<HostUrn>
    {
        [JsonPropertyName("uuid")]
        public string? Uuid { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("ip")]
        public string? Ip { get; set; }

        /// <summary>
        /// "normal" for a host in service.
        /// </summary>
        [JsonPropertyName("status")]
        public string? Status { get; set; }

        /// <summary>
        /// FcHost checks this before the status, so it overrides any status.
        /// </summary>
        [JsonPropertyName("isMaintaining")]
        public bool IsMaintaining { get; set; }

        /// <summary>
        /// Address of the host's statistics resource.
        /// </summary>
        [JsonPropertyName("computeResourceStatics")]
        public string? ComputeResourceStatics { get; set; }
    }
}
