/*
 * Holds the code and message of one server error.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

using System.Text.Json.Serialization;

public class PxgErrorDto
{
    [JsonPropertyName("code")]
    public int Code { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; }

    public override string ToString()
    {
        // A code of 5 and a message "x" give "KSC error 5: x".
        return $"KSC error {Code}: {Message}";
    }
}
