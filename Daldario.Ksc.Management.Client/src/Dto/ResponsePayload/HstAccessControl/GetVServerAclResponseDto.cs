/*
 * Internal response type returning a virtual server's ACL parameters from pAclParams, alongside
 * the error fields inherited from KscErrorDto.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload.HstAccessControl;

using Common.HstAccessControl;
using System.Text.Json.Serialization;

internal class GetVServerAclResponseDto : KscErrorDto
{
    [JsonPropertyName("pAclParams")]
    public AclParametersDto? AclParameters { get; set; }
}
