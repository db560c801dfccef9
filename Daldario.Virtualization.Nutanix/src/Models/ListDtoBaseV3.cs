/*
 * Generic v3 list response with entities and a total_matches count. It also holds the uuid
 * reference type used by entity metadata and by host and VM references.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models
{
    public class ListDtoBaseV3<T>
    {
        [JsonPropertyName("entities")]
        public T[]? Entities { get; set; }

        [JsonPropertyName("metadata")]
        public RequestMetadataDtoV3 Metadata { get; set; } = null!;
    }

    public class EntityReferenceDtoV3
    {
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; } = null!;
    }

    public class RequestMetadataDtoV3
    {
        [JsonPropertyName("total_matches")]
        public int TotalMatches { get; set; }
    }
}
