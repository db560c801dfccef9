/*
 * Two JSON shapes for infrastructure credentials, one for deployment and one for read-only
 * balancing, with identical fields. Domain and password are left out of written JSON when null.
 */
using Common.Attributes;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    /// <summary>
    /// Учетная запись администратора (развертывание); пароль передается в Base64 и не возвращается.
    /// </summary>
    public class InfrastructureAdminAccountDto
    {
        [JsonPropertyName("domain")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(false, false, true)]
        public string Domain { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Holds the Base64 text exactly as sent; nothing here encodes or decodes it, so whoever
        /// consumes it must decode it.
        /// </summary>
        [JsonPropertyName("password")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(all: false, read: false, write: true, isSecret: true)]
        public string PasswordBase64 { get; set; }
    }

    /// <summary>
    /// Учетная запись только для чтения (балансировка); пароль передается в Base64 и не возвращается.
    /// </summary>
    public class InfrastructureReadOnlyAccountDto
    {
        [JsonPropertyName("domain")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(false, false, true)]
        public string Domain { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Same handling as the admin account: Base64 text is kept as sent, and the property is
        /// omitted from output when null.
        /// </summary>
        [JsonPropertyName("password")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(all: false, read: false, write: true, isSecret: true)]
        public string PasswordBase64 { get; set; }
    }
}
