using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory.OpenStack
{
    /// <summary>
    /// Ресурсы, доступные для внесения изменения в расположении ВМ.
    /// </summary>
    public class OpenStackVmLocationResourcesDto
    {
        /// <summary>
        /// Список доступный сетей
        /// </summary>
        [JsonPropertyName("networks")]
        public NetworkDto[] Networks { get; set; }

        /// <summary>
        /// Список доступных типов хранилищ.
        /// </summary>
        [JsonPropertyName("volumeTypes")]
        public VolumeTypeDto[] VolumeTypes { get; set; }

        /// <summary>
        /// Список доступных групп безопасности.
        /// </summary>
        [JsonPropertyName("securityGroups")]
        public SecurityGroupDto[] SecurityGroups { get; set; }

        /// <summary>
        /// Список доступных групп серверов.
        /// </summary>
        [JsonPropertyName("serverGroups")]
        public ServerGroupDto[] ServerGroups { get; set; }

        /// <summary>
        /// Список доступных шаблонов конфигураций для развертывания ВМ.
        /// </summary>
        [JsonPropertyName("flavors")]
        public FlavorDto[] Flavors { get; set; }

        /// <summary>
        /// Список доступных зон развертывания.
        /// </summary>
        [JsonPropertyName("availabilityZones")]
        public AvailabilityZoneDto[] AvailabilityZones { get; set; }
    }
}
