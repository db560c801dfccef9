using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// An asynchronous task of the management service, polled until it leaves RUNNING.
    /// </summary>
    public class TaskInfoDto
    {
        [JsonPropertyName("task_id")]
        public string TaskId { get; set; } = null!;

        /// <summary>
        /// RUNNING, SUCCEEDED or FAILED.
        /// </summary>
        [JsonPropertyName("state")]
        public string State { get; set; } = null!;

        [JsonPropertyName("progress")]
        public int? Progress { get; set; }

        [JsonPropertyName("error_message")]
        public string? ErrorMessage { get; set; }
    }
}
