using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents response.
    /// </summary>
    public class ResponseDto
    {
        /// <summary>
        /// Gets or sets request ID.
        /// </summary>
        [JsonPropertyName("request_id")]
        public string? RequestId { get; set; }

        /// <summary>
        /// Gets or sets task info for old response format.
        /// </summary>
        [JsonPropertyName("task")]
        public TaskInfoDto? Task { get; set; }

        /// <summary>
        /// Gets or sets task info for new response format.
        /// </summary>
        [JsonPropertyName("task_info")]
        public TaskInfoDto? TaskInfo { get; set; }
    }
}
