using Common.Attributes;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto
{
    /// <summary>
    /// Образ для развертывания ВМ безопасности
    /// </summary>
    public class SvmScenarioImageDto
    {
        /// <summary>
        /// Идентификатор образа ВМ безопасности
        /// </summary>
        [JsonPropertyName("id")]
        public string SvmImageId { get; set; }

        /// <summary>
        /// Флаг для пропуска проверки подписи образа
        /// </summary>
        [JsonPropertyName("skipCheckIntegrity")]
        [PropertyMetadata(false, false, true)]
        public bool? SkipCheckIntegrity { get; set; }

        /// <summary>
        /// Локализация образа ВМ безопасности
        /// </summary>
        [JsonPropertyName("localization")]
        public string Localization { get; set; }
    }
}
