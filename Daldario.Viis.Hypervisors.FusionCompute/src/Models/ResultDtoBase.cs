/*
 * Common shape for list responses: a nullable total, plus an abstract Items array that each
 * subclass binds to its own JSON property name.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public abstract class ResultDtoBase<T>
    {
        [JsonPropertyName("total")]
        public int? Total { get; set; }

        public abstract T[]? Items { get; set; }
    }
}
