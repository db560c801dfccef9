/*
 * JSON shapes for the settings used to connect to NSX and for the result of testing that
 * connection; type and status travel as strings whose allowed values WrappingEnum ties to NsxType
 * and NsxTestConnectionStatus.
 */
using Common.Attributes;
using Daldario.Viis.Infrastructures.Model.Nsx;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx
{
    /// <summary>
    /// Параметры подключения к NSX; пароль только принимается.
    /// </summary>
    public class NsxConnectionInfoDto
    {
        [JsonPropertyName("type")]
        [WrappingEnum(typeof(NsxType))]
        public string Type { get; set; }

        [JsonPropertyName("address")]
        public string Address { get; set; }

        [JsonPropertyName("username")]
        public string Username { get; set; }

        /// <summary>
        /// Dropped from the JSON when null, so output that leaves it unset carries no password key
        /// at all.
        /// </summary>
        [JsonPropertyName("password")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(all: false, read: false, write: true, isSecret: true)]
        public string Password { get; set; }
    }

    /// <summary>
    /// Результат проверки подключения к NSX.
    /// </summary>
    public class NsxTestConnectionResultDto
    {
        [JsonPropertyName("status")]
        [WrappingEnum(typeof(NsxTestConnectionStatus))]
        public string Status { get; set; }

        /// <summary>
        /// Left out of the JSON when null, so a status without a message is written as the status
        /// alone.
        /// </summary>
        [JsonPropertyName("message")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Message { get; set; }
    }
}
