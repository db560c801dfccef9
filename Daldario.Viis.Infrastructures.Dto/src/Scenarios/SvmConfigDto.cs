using Common.Attributes;
using Daldario.Viis.Infrastructures.Dto.Settings;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Scenarios
{
    /// <summary>
    /// Конфигурация ВМ безопасности.
    /// </summary>
    public class SvmConfigDto
    {
        /// <summary>
        /// Настройки для установки ВМ безопасности.
        /// </summary>
        [JsonPropertyName("svmSettings")]
        [PropertyMetadata(false, false, true)]
        public SvmSettingsDto SvmSettings { get; set; }

        /// <summary>
        /// Информация о развертывании,
        /// в том числе о месте развертывания экземпляра защищаемой ВМ .
        /// </summary>
        [JsonPropertyName("deploymentInfo")]
        public SvmDeploymentInfoDto DeploymentInfo { get; set; }
    }
}
