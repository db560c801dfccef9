using System.Text.Json.Serialization;

namespace Daldario.Ksc.Management.Client.Dto.Common.HstAccessControl
{
    /// <summary>
    /// Access-control list of a virtual server; every entry is wrapped in a typed "params" object.
    /// </summary>
    public class AclParametersDto
    {
        [JsonPropertyName("allowed")]
        public ParamsDto<AclPermissionsDto>[] Allowed { get; set; }

        [JsonPropertyName("denied")]
        public ParamsDto<AclPermissionsDto>[] Denied { get; set; }

        [JsonPropertyName("roles")]
        public ParamsDto<AclRolesDto>[] Roles { get; set; }
    }
}
