using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Settings.OpenStack
{
    /// <summary>
    /// Настройки подключения виртуальной машины к сети OpenStack
    /// </summary>
    public class OpenStackNetworkSettingsDto
    {
        /// <summary>
        /// Идентификатор сети
        /// </summary>
        [JsonPropertyName("id")]
        public string NetworkId { get; set; }

        /// <summary>
        /// Настройки сетевых адаптеров
        /// </summary>
        [JsonPropertyName("ports")]
        public OpenStackNetworkPortSettingsDto[] Ports { get; set; }
    }
}
