/*
 * Response whose PxgRetVal is read as a string session token.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

using System.Text.Json.Serialization;

public class SessionTokenDto : KscErrorDto
{
    [JsonPropertyName("PxgRetVal")]
    public string Token { get; set; }
}
