/*
 * Serialisable form of one role entry, with the same account and flag fields as permission entries
 * but roles sent as plain strings.
 */
using System.Text.Json.Serialization;

namespace Daldario.Ksc.Management.Client.Dto.Common.HstAccessControl
{
    public class AclRolesDto
    {
        [JsonPropertyName("account")]
        public ParamsDto<AclAccountDto> Account { get; set; }

        [JsonPropertyName("inerasable")]
        public bool Inerasable { get; set; }

        [JsonPropertyName("read_only")]
        public bool ReadOnly { get; set; }

        [JsonPropertyName("roles")]
        public string[] Roles { get; set; }
    }
}
