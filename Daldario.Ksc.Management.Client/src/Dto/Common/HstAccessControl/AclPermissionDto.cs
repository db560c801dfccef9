/*
 * Reads one permission from JSON. Type, display name and description sit at the top level. Under
 * "data" is a params-wrapped map whose params-wrapped values hold the product, the operation mask
 * and the version.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Daldario.Ksc.Management.Client.Dto.Common.HstAccessControl
{
    /// <summary>
    /// One permission; its product, operation mask and version sit under its name in "data".
    /// </summary>
    public class AclPermissionDto
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("display_name")]
        public string DisplayName { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Two ParamsDto layers are involved, so AclPermissionData.Value[key].Value reaches an
        /// AclPermissionDataDto, and each layer may be null.
        /// </summary>
        [JsonPropertyName("data")]
        public ParamsDto<Dictionary<string, ParamsDto<AclPermissionDataDto>>> AclPermissionData { get; set; }
    }

    public class AclPermissionDataDto
    {
        [JsonPropertyName("product")]
        public string Product { get; set; }

        /// <summary>
        /// The operation mask is read as a JSON number into an int.
        /// </summary>
        [JsonPropertyName("operation_mask")]
        public int OperationMask { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; }
    }
}
