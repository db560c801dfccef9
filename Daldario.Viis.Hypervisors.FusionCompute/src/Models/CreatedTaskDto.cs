/*
 * Task reference returned by the API, holding the task URN and URI as raw strings rather than
 * typed URNs.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class CreatedTaskDto
    {
        [JsonPropertyName("taskUrn")]
        public string? TaskUrn { get; set; }

        [JsonPropertyName("taskUri")]
        public string? TaskUri { get; set; }
    }
}
