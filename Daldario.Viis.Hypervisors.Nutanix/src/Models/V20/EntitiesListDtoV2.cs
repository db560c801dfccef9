/*
 * Generic v2.0 list response made of an entity array plus metadata whose grand_total_entities
 * count is read as a long.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models.V20;

public class EntitiesListDtoV2<T>
{
    [JsonPropertyName("entities")]
    public T[] Entities { get; set; }

    [JsonPropertyName("metadata")]
    public MetadataDtoV2 Metadata { get; set; }

    public class MetadataDtoV2
    {
        [JsonPropertyName("grand_total_entities")]
        public long GrandTotalEntities { get; set; }
    }
}
