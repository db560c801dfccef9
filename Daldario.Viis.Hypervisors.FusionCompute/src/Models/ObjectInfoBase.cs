/*
 * Generic base for API objects identified by a typed URN; the constraint means the urn field is
 * read as that concrete URN type.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class ObjectInfoBase<T> where T : Urn
    {
        [JsonPropertyName("urn")]
        public T? Urn { get; set; }
    }
}
