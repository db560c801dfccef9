/*
 * Minimal asynchronous-operation response carrying the server-side task's URN, read through the
 * TaskUrn converter.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class AsyncOperationResultDto
    {
        [JsonPropertyName("taskUrn")]
        public TaskUrn? TaskUrn { get; set; }
    }
}
