/*
 * Describes one managed infrastructure as exchanged in JSON: its id, type, address, names, version
 * and edition, connection state, accounts and warnings. Enum-valued fields are strings tied to
 * enums through WrappingEnum. Type-specific settings stay as a raw JsonElement described as
 * OpenStack settings. PropertyMetadata flags mark which fields are read, written or both, and
 * several fields are left out of the output while null.
 */
using Common.Attributes;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.OpenStack;
using Daldario.Viis.Infrastructures.Model;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    /// <summary>
    /// Managed infrastructure details
    /// </summary>
    public class InfrastructureDto
    {
        /// <summary>
        /// Written only once an id is set; the read and write flags are both on.
        /// </summary>
        [JsonPropertyName("infrastructureId")]
        [PropertyMetadata(all: false, read: true, write: true)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Id { get; set; }

        /// <summary>
        /// The infrastructure type as a string whose value set is InfrastructureType.
        /// </summary>
        [JsonPropertyName("type")]
        [WrappingEnum(typeof(InfrastructureType))]
        public string Type { get; set; }

        /// <summary>
        /// Raw JSON, so the settings of any infrastructure type can pass through. It is skipped
        /// when the element is default (Undefined), and its flags mark it as written but not read.
        /// </summary>
        [JsonPropertyName("specificSettings")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        [PropertyMetadata(all: false, read: false, write: true)]
        [DescribedDynamicType(typeof(OpenStackSpecificSettingsDto))]
        public JsonElement SpecificSettingsElement { get; set; }

        [JsonPropertyName("address")]
        public string Address { get; set; }

        [JsonPropertyName("displayName")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(all: false, read: true, write: true)]
        public string DisplayName { get; set; }

        [JsonPropertyName("name")]
        [PropertyMetadata(all: false, read: true, write: true)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Name { get; set; }

        /// <summary>
        /// Version and ConnectionInfo are the only fields here with read set and write cleared; the
        /// other flagged fields differ.
        /// </summary>
        [JsonPropertyName("version")]
        [PropertyMetadata(all: false, read: true, write: false)]
        public string Version { get; set; }

        [JsonPropertyName("edition")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(all: false, read: true, write: true)]
        public string Edition { get; set; }

        /// <summary>
        /// Carries both the admin and the read-only connection state.
        /// </summary>
        [JsonPropertyName("connectionInfo")]
        [PropertyMetadata(all: false, read: true, write: false)]
        public ConnectionInfoDto ConnectionInfo { get; set; }

        [JsonPropertyName("accounts")]
        public InfrastructureAccountsDto Accounts { get; set; }

        /// <summary>
        /// Warnings about infrastructure management algorithm
        /// </summary>
        [JsonPropertyName("warnings")]
        [WrappingEnum(typeof(InfrastructureWarningType))]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(all: false, read: true, write: true)]
        public string[] Warnings { get; set; }
    }
}
