/*
 * JSON shape of an access-control account, mapped by System.Text.Json to snake_case names. The
 * numeric ids are nullable, so an absent field reads as null rather than 0.
 */
using System.Text.Json.Serialization;

namespace Daldario.Ksc.Management.Client.Dto.Common.HstAccessControl
{
    /// <summary>
    /// The account of an access-control entry; fields that don't apply stay null.
    /// </summary>
    public class AclAccountDto
    {
        [JsonPropertyName("display_name")]
        public string DisplayName { get; set; }

        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("ksc_internal_user_id")]
        public int? KscInternalUserId { get; set; }

        [JsonPropertyName("ksc_unix_gid")]
        public int? KscUnixGid { get; set; }

        [JsonPropertyName("ksc_unix_uid")]
        public int? KscUnixUid { get; set; }

        [JsonPropertyName("user_principal_name")]
        public string UserPrincipalName { get; set; }

        /// <summary>
        /// Kept as text; it is not parsed into a Guid.
        /// </summary>
        [JsonPropertyName("object_guid")]
        public string ObjectGuid { get; set; }
    }
}
