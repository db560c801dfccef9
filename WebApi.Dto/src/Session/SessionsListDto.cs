/*
 * Wraps sessions under the JSON key sessions, with no XML mapping attributes.
 */
using System.Text.Json.Serialization;

namespace WebApi.Dto.Session;

public class SessionsListDto
{
    [JsonPropertyName("sessions")]
    public SessionDto[]? Items { get; set; }
}
