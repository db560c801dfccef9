using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Settings
{
    /// <summary>
    /// Параметры подключения ВМ безопасности к KSC.
    /// </summary>
    public class KscSettingsDto
    {
        /// <summary>
        /// Адрес сервера KSC.
        /// </summary>
        [JsonPropertyName("address")]
        public string Address { get; set; }

        /// <summary>
        /// Порт агента администрирования.
        /// </summary>
        [JsonPropertyName("port")]
        public int? Port { get; set; }

        /// <summary>
        /// SSL-порт агента администрирования.
        /// </summary>
        [JsonPropertyName("sslPort")]
        public int? SslPort { get; set; }

        /// <summary>
        /// Язык.
        /// </summary>
        [JsonPropertyName("language")]
        public string Language { get; set; }
    }
}
