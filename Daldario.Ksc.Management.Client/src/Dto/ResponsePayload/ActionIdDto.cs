/*
 * Response carrying an action id string read from strActionGuid, plus the error fields inherited
 * from KscErrorDto.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

using System.Text.Json.Serialization;

public class ActionIdDto : KscErrorDto
{
    [JsonPropertyName("strActionGuid")]
    public string ActionId { get; set; }
}
