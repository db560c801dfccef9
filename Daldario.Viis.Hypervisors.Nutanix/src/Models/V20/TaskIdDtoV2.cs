/*
 * Holds a v2.0 task_uuid, the identifier whose status NutanixTaskJobV2 polls.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models.V20;

public class TaskIdDtoV2
{
    [JsonPropertyName("task_uuid")]
    public string TaskUuid { get; set; }
}
