using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class TaskInfoDto : ObjectInfoBase<TaskUrn>
    {
        /// <summary>
        /// waiting / running / success / failed / cancelling / cancelled
        /// </summary>
        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("progress")]
        public int? Progress { get; set; }

        /// <summary>
        /// Error code of a failed task.
        /// </summary>
        [JsonPropertyName("reason")]
        public string? Reason { get; set; }

        [JsonPropertyName("reasonDes")]
        public string? ReasonDescription { get; set; }
    }
}
