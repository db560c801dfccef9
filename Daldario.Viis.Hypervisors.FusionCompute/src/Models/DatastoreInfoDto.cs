/*
 * A datastore record deserialized from the API's JSON: its name and its freeSizeGB figure.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class DatastoreInfoDto : ObjectInfoBase<DatastoreUrn>
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("freeSizeGB")]
        public long? FreeSizeGb { get; set; }
    }
}
