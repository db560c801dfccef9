/*
 * Serialisable form of one permission entry: JSON names are set explicitly, and the account and
 * each permission travel inside ParamsDto wrappers.
 */
using System.Text.Json.Serialization;

namespace Daldario.Ksc.Management.Client.Dto.Common.HstAccessControl
{
    public class AclPermissionsDto
    {
        [JsonPropertyName("account")]
        public ParamsDto<AclAccountDto> Account { get; set; }

        [JsonPropertyName("inerasable")]
        public bool Inerasable { get; set; }

        [JsonPropertyName("read_only")]
        public bool ReadOnly { get; set; }

        [JsonPropertyName("permissions")]
        public ParamsDto<AclPermissionDto>[] Permissions { get; set; }
    }
}
