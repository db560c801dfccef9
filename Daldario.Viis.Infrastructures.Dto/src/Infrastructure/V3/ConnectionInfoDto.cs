/*
 * Pairs the admin and read-only connection states of one infrastructure under "admin" and
 * "readOnly".
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    public class ConnectionInfoDto
    {
        [JsonPropertyName("admin")]
        public AdminConnectionInfoDto AdminConnectionInfo { get; set; }

        [JsonPropertyName("readOnly")]
        public ReadonlyConnectionInfoDto ReadonlyConnectionInfo { get; set; }
    }
}
