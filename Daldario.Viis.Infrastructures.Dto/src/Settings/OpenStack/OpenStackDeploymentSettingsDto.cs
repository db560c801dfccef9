using Common.Attributes;
using Daldario.Viis.Infrastructures.Dto.Settings;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Settings.OpenStack
{
    /// <summary>
    /// Данные конфигурации ВМ с платформы OpenStack
    /// </summary>
    public class OpenStackDeploymentSettingsDto : DeploymentSettingsBase
    {
        /// <summary>
        /// Идентификатор шаблона конфигурации ВМ
        /// </summary>
        [JsonPropertyName("flavorId")]
        [PropertyMetadata(false, false, true)]
        public string FlavorId { get; set; }

        /// <summary>
        /// Идентификатор типа хранилища
        /// </summary>
        [JsonPropertyName("volumeTypeId")]
        [PropertyMetadata(false, false, true)]
        public string VolumeTypeId { get; set; }

        /// <summary>
        /// Имя зоны доступности в которой будет развернута ВМ
        /// </summary>
        [JsonPropertyName("availabilityZoneName")]
        [PropertyMetadata(false, false, true)]
        public string AvailabilityZoneName { get; set; }

        /// <summary>
        /// Идентификатор группы серверов
        /// </summary>
        [JsonPropertyName("serverGroupId")]
        [PropertyMetadata(false, false, true)]
        public string ServerGroupId { get; set; }

        /// <summary>
        /// Настройки сетевых адаптеров
        /// </summary>
        [JsonPropertyName("networks")]
        public OpenStackNetworkSettingsDto[] NetworkSettings { get; set; }
    }
}
