/*
 * Status snapshot of a v2.0 task as polled by NutanixTaskJobV2. progress_status drives the job
 * state and percentage_complete drives its progress. meta_response's error code and detail feed
 * the failure exception and the error log.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models.V20;

public class TaskResultDtoV2
{
    [JsonPropertyName("operation_type")]
    public string OperationType { get; set; }

    /// <summary>
    /// Queued / Running / Suspended / Succeeded / Failed / Aborted
    /// </summary>
    [JsonPropertyName("progress_status")]
    public string ProgressStatus { get; set; }

    /// <summary>
    /// Integer number between 0 and 100.
    /// </summary>
    [JsonPropertyName("percentage_complete")]
    public int PercentageComplete { get; set; }

    /// <summary>
    /// Becomes the text of the plain Exception that NutanixTaskJobV2 returns for a failed task with
    /// no special error code.
    /// </summary>
    [JsonPropertyName("message")]
    public string Message { get; set; }

    [JsonPropertyName("meta_response")]
    public MetaResponseDtoV2 MetaResponseDto { get; set; }

    [JsonPropertyName("subtask_uuid_list")]
    public string[] SubtaskListDto { get; set; }

    [JsonPropertyName("entity_list")]
    public EntityDtoV2[] EntityList { get; set; }

    public class MetaResponseDtoV2
    {
        /// <summary>
        /// NutanixTaskJobV2 turns error code 31 into a DiagnosticsException instead of a plain
        /// Exception.
        /// </summary>
        [JsonPropertyName("error_code")]
        public long ErrorCode { get; set; }

        [JsonPropertyName("error_detail")]
        public string ErrorDetail { get; set; }
    }

    public class EntityDtoV2
    {
        [JsonPropertyName("entity_id")]
        public string EntityId { get; set; }

        [JsonPropertyName("entity_type")]
        public string EntityType { get; set; }
    }
}
