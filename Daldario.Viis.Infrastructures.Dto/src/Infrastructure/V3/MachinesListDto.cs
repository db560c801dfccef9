/*
 * Wraps an array of inventory object DTOs under the JSON key "machines".
 */
using Daldario.Viis.Infrastructures.Dto.Inventory;

using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    public class MachinesListDto
    {
        [JsonPropertyName("machines")]
        public InventoryObjectDto[] Items { get; set; }
    }
}
