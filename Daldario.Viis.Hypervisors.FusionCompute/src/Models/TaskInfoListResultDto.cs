/*
 * Task list response that maps the JSON "tasks" array onto Items.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class TaskInfoListResultDto : ResultDtoBase<TaskInfoDto>
    {
        [JsonPropertyName("tasks")]
        public override TaskInfoDto[]? Items { get; set; }
    }
}
