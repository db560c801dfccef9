/*
 * Base of all envelopes, carrying the request_id of the call.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class ResponseDto
{
    [JsonPropertyName("request_id")]
    public string RequestId { get; set; } = null!;
}
