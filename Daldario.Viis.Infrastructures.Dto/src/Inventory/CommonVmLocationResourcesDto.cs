using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory
{
    /// <summary>
    /// Ресурсы, доступные для внесения изменения в расположении ВМ.
    /// Подобие с vCenter
    /// </summary>
    public class CommonVmLocationResourcesDto
    {
        /// <summary>
        /// Список доступный сетей
        /// </summary>
        [JsonPropertyName("networks")]
        public NetworkDto[] Networks { get; set; }

        /// <summary>
        /// Список доступных хранилищ.
        /// </summary>
        [JsonPropertyName("storages")]
        public StorageDto[] Storages { get; set; }
    }
}
