using Common.Attributes;
using Daldario.Viis.Infrastructures.Dto.Settings;
using Daldario.Viis.Infrastructures.Dto.Settings.OpenStack;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Scenarios
{
    /// <summary>
    /// Описание развертывания экземпляра защищаемой ВМ.
    /// </summary>
    public class SvmDeploymentInfoDto
    {
        /// <summary>
        /// Тип развертывания.
        /// </summary>
        [JsonPropertyName("type")]
        [WrappingEnum(typeof(SvmDeploymentLocationType))]
        public string DeploymentLocationType { get; set; }

        /// <summary>
        /// Информация о месте и способе развертывания экземпляра защищаемой ВМ.
        /// </summary>
        [JsonPropertyName("target")]
        public SvmDeploymentTargetDto DeploymentTarget { get; set; }

        /// <summary>
        /// Конфигурация экземпляра защищаемой ВМ.
        /// </summary>
        [JsonPropertyName("settings")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        [DescribedDynamicType(typeof(CommonDeploymentSettingsDto))]
        [DescribedDynamicType(typeof(OpenStackDeploymentSettingsDto))]
        [PropertyMetadata(false, false, true)]
        public JsonElement SettingsElement { get; set; }
    }
}
