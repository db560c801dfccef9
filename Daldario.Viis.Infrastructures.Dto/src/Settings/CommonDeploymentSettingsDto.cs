using Common.Attributes;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Settings
{
    /// <summary>
    /// Данные общей конфигурации ВМ
    /// </summary>
    public class CommonDeploymentSettingsDto : DeploymentSettingsBase
    {
        /// <summary>
        /// Идентификатор хранилища
        /// </summary>
        [JsonPropertyName("storageId")]
        [PropertyMetadata(false, false, true)]
        public string StorageId { get; set; }

        /// <summary>
        /// Настройки сетевых адаптеров
        /// </summary>
        [JsonPropertyName("networks")]
        public CommonNetworkSettingsDto[] NetworkSettings { get; set; }
    }
}
