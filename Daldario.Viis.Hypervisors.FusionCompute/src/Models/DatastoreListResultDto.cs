/*
 * Datastore list response; binds the JSON "datastores" array to the shared Items property of
 * ResultDtoBase.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class DatastoreListResultDto : ResultDtoBase<DatastoreInfoDto>
    {
        [JsonPropertyName("datastores")]
        public override DatastoreInfoDto[]? Items { get; set; }
    }
}
