using Common.Attributes;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Settings
{
    /// <summary>
    /// Настройки для установки ВМ безопасности.
    /// </summary>
    public class SvmSettingsDto
    {
        /// <summary>
        /// Имя ВМ безопасности.
        /// </summary>
        [JsonPropertyName("name")]
        [PropertyMetadata(false, false, true)]
        public string Name { get; set; }

        /// <summary>
        /// Пароль для учетной записи SVM\klatex.
        /// </summary>
        [JsonPropertyName("password")]
        [PropertyMetadata(false, false, true)]
        public string Password { get; set; }

        /// <summary>
        /// Параметры подключения к KSC.
        /// </summary>
        [JsonPropertyName("ksc")]
        [PropertyMetadata(false, false, true)]
        public KscSettingsDto KscSettings { get; set; }

        /// <summary>
        /// Настройки учетных записей ВМ безопасности.
        /// </summary>
        [JsonPropertyName("users")]
        [PropertyMetadata(false, false, true)]
        public SvmAccountsSettingsDto SvmAccountsSettings { get; set; }

        /// <summary>
        /// Настройки сервиса DNS для ВМ безопасности.
        /// </summary>
        [JsonPropertyName("dns")]
        [PropertyMetadata(false, false, true)]
        public DnsSettingsDto DnsSettings { get; set; }
    }

    /// <summary>
    /// Настройки сервиса DNS для ВМ безопасности.
    /// </summary>
    public class DnsSettingsDto
    {
        /// <summary>
        /// Адрес основного DNS сервера.
        /// </summary>
        [JsonPropertyName("main")]
        public string Main { get; set; }

        /// <summary>
        /// Адрес резервного DNS сервера.
        /// </summary>
        [JsonPropertyName("alternative")]
        [PropertyMetadata(false, false, true)]
        public string Alternative { get; set; }
    }

    /// <summary>
    /// Настройки учетной записи klconfig.
    /// </summary>
    public class KLConfigAccountSettingsDto
    {
        /// <summary>
        /// Пароль учётной записи klconfig.
        /// </summary>
        [JsonPropertyName("password")]
        public string Password { get; set; }
    }

    /// <summary>
    /// Настройки учетной записи root.
    /// </summary>
    public class RootAccountSettingsDto
    {
        /// <summary>
        /// Разрешен SSH доступ под root.
        /// </summary>
        [JsonPropertyName("allowSshAccess")]
        [PropertyMetadata(false, false, true)]
        public bool? AllowSshAccess { get; set; }

        /// <summary>
        /// Пароль для учетной записи root.
        /// </summary>
        [JsonPropertyName("password")]
        [PropertyMetadata(false, false, true)]
        public string Password { get; set; }
    }

    /// <summary>
    /// Настройки учетных записей ВМ безопасности.
    /// </summary>
    public class SvmAccountsSettingsDto
    {
        /// <summary>
        /// Настройки учетной записи root.
        /// </summary>
        [JsonPropertyName("root")]
        public RootAccountSettingsDto RootAccount { get; set; }

        /// <summary>
        /// Настройки учетной записи klconfig.
        /// </summary>
        [JsonPropertyName("klconfig")]
        public KLConfigAccountSettingsDto KLConfigAccount { get; set; }
    }
}
