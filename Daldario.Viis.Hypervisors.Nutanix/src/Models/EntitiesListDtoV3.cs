/*
 * Deserializes a v3 list response into an array of typed entities plus metadata holding
 * total_matches as an int. The generic constraints keep each entity's status and resources types
 * consistent.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models;

public class EntitiesListDtoV3<TEntity, TStatus, TResources> where TEntity : EntityDtoBaseV3<TStatus, TResources> where TStatus : StatusDtoBaseV3<TResources>
{
    [JsonPropertyName("entities")]
    public TEntity[] Entities { get; set; }

    [JsonPropertyName("metadata")]
    public RequestMetadataDto Metadata { get; set; }

    public class RequestMetadataDto
    {
        [JsonPropertyName("total_matches")]
        public int TotalMatches { get; set; }
    }
}
