/*
 * Response describing an action's progress: whether it is finalized, whether it succeeded, a state
 * code and a delay before the next check, on top of KscErrorDto's fields.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

using System.Text.Json.Serialization;

public class ActionStateDto : KscErrorDto
{
    [JsonPropertyName("bFinalized")]
    public bool Finalized { get; set; }
    
    [JsonPropertyName("bSuccededFinalized")]
    public bool Succeded { get; set; }

    [JsonPropertyName("lStateCode")]
    public int StateCode { get; set; }

    [JsonPropertyName("lNextCheckDelay")]
    public int NextCheckDelay { get; set; }
}
