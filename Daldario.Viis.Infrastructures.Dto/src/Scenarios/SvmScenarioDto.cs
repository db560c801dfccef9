using Common.Attributes;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Scenarios
{
    /// <summary>
    /// Сценарий развертывания ВМ безопасности
    /// </summary>
    public class SvmScenarioDto
    {
        /// <summary>
        /// Максимально возможное количество параллельных развертываний
        /// </summary>
        [JsonPropertyName("threadsCount")]
        [PropertyMetadata(false, false, true)]
        public int? ParallelDeployments { get; set; }

        /// <summary>
        /// Образ для развертывания ВМ безопасности
        /// </summary>
        [JsonPropertyName("image")]
        [PropertyMetadata(false, false, true)]
        public SvmScenarioImageDto SvmImage { get; set; }

        /// <summary>
        /// Список конфигураций ВМ безопасности.
        /// </summary>
        [JsonPropertyName("svms")]
        public SvmConfigDto[] SvmConfigs { get; set; }
    }
}
