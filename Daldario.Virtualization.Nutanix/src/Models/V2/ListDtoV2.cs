/*
 * Generic v2.0 list response with entities and a grand_total_entities count stored as long.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models.V2
{
    public class ListDtoV2<T>
    {
        [JsonPropertyName("entities")]
        public T[] Entities { get; set; } = null!;

        [JsonPropertyName("metadata")]
        public MetadataDtoV2 Metadata { get; set; } = null!;
    }

    public class MetadataDtoV2
    {
        [JsonPropertyName("grand_total_entities")]
        public long GrandTotalEntities { get; set; }
    }
}
