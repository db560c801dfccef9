/*
 * Common v3 entity envelope, with a typed status block and metadata holding kind and uuid. Entity
 * classes such as ClusterInfoDtoV3 supply the status and resources types.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models;

public class EntityDtoBaseV3<TStatus, TResources> where TStatus : StatusDtoBaseV3<TResources>
{
    [JsonPropertyName("status")]
    public TStatus Status { get; set; }

    [JsonPropertyName("metadata")]
    public EntityMetadataDto Metadata { get; set; }

    public class EntityMetadataDto
    {
        [JsonPropertyName("kind")]
        public string Kind { get; set; }

        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
    }
}
