/*
 * Response for an asynchronous add operation: the inherited task URN plus the created object's
 * URN, typed by T.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class AddObjectResultDto<T> : AsyncOperationResultDto where T : Urn
    {
        [JsonPropertyName("urn")]
        public T? Urn { get; set; }
    }
}
