/*
 * Error body of a failed call; its code selects re-login, access-denied mapping or VmsException.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class ErrorInfoDto : ResponseDto
{
    [JsonPropertyName("message")]
    public string Message { get; set; } = null!;

    [JsonPropertyName("code")]
    public string Code { get; set; } = null!;
}
