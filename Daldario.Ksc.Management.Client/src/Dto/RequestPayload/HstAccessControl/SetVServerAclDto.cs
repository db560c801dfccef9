/*
 * Request body pairing a virtual server id with ACL parameters and a flag, each sent under the
 * wire key named in its JsonPropertyName attribute.
 */
namespace Daldario.Ksc.Management.Client.Dto.RequestPayload.HstAccessControl;

using Common.HstAccessControl;
using System.Text.Json.Serialization;

public class SetVServerAclDto
{
    [JsonPropertyName("nId")]
    public int VirtualServerId { get; set; }

    [JsonPropertyName("pAclParams")]
    public AclParametersDto? AclParameters { get; set; }

    [JsonPropertyName("bCheckCurrentUserAce")]
    public bool CheckCurrentUserAce { get; set; }
}
