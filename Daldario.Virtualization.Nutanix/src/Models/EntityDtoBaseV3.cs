/*
 * Shared v3 entity shape: a typed status object plus metadata carrying the entity's uuid.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models
{
    public abstract class EntityDtoBaseV3<TStatus>
    {
        [JsonPropertyName("status")]
        public TStatus Status { get; set; } = default!;

        [JsonPropertyName("metadata")]
        public EntityReferenceDtoV3 Metadata { get; set; } = default!;
    }
}
