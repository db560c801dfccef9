using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory.OpenStack
{
    /// <summary>
    /// Доступная зона развертывания.
    /// </summary>
    public class AvailabilityZoneDto
    {
        /// <summary>
        /// Имя зоны доступности.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
