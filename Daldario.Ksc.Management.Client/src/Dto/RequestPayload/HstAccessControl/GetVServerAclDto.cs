/*
 * Request body carrying one virtual server id, serialized under the key nId.
 */
namespace Daldario.Ksc.Management.Client.Dto.RequestPayload.HstAccessControl;

using System.Text.Json.Serialization;

public class GetVServerAclDto
{
    [JsonPropertyName("nId")]
    public int VirtualServerId { get; set; }
}
