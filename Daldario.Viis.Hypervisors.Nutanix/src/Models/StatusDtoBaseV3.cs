/*
 * Base v3 status block holding the entity name and a resources payload whose type each entity
 * supplies.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models;

public class StatusDtoBaseV3<TResources>
{
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("resources")]
    public TResources Resources { get; set; }
}
