/*
 * Request body holding a single user id under the key lUserId.
 */
namespace Daldario.Ksc.Management.Client.Dto.RequestPayload;

using System.Text.Json.Serialization;

public class UserIdDto
{
    [JsonPropertyName("lUserId")]
    public int UserId { get; set; }
}
