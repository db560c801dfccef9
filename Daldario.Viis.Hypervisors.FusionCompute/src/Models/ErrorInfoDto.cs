/*
 * The API's error body. FcRestHandler treats a reply as an error when ErrorCode is non-empty.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class ErrorInfoDto
    {
        [JsonPropertyName("errorCode")]
        public string? ErrorCode { get; set; }

        [JsonPropertyName("errorDes")]
        public string? ErrorDescription { get; set; }
    }
}
