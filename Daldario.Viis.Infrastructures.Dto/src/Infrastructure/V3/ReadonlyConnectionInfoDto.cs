/*
 * Describes the read-only connection of an infrastructure in the same JSON layout as the admin
 * connection info, plus an update period in seconds. The details stay raw JSON that may take the
 * Xen or OpenStack connection details shape.
 */
using Common.Attributes;

using Daldario.Virtualization.Models;

using System.Text.Json;
using System.Text.Json.Serialization;


namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    public class ReadonlyConnectionInfoDto
    {
        /// <summary>
        /// Status and Error use ConnectionStatus and ConnectionError from
        /// Daldario.Virtualization.Models, not the Virtualization3 types used for the admin
        /// connection.
        /// </summary>
        [JsonPropertyName("status")]
        [WrappingEnum(typeof(ConnectionStatus))]
        public string Status { get; set; }

        [JsonPropertyName("connectionError")]
        [WrappingEnum(typeof(ConnectionError))]
        public string Error { get; set; }

        [JsonPropertyName("errorMessage")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(all: false, read: false, write: true)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// A plain int with no ignore condition, so it is always written, as 0 when unset.
        /// </summary>
        [JsonPropertyName("updatePeriodSeconds")]
        public int UpdatePeriod { get; set; }

        /// <summary>
        /// WhenWritingDefault drops the details when the element is default, whose ValueKind is
        /// Undefined.
        /// </summary>
        [JsonPropertyName("details")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        [PropertyMetadata(all: false, read: false, write: true)]
        [DescribedDynamicType(typeof(Xen.XenConnectionDetailsDto))]
        [DescribedDynamicType(typeof(OpenStack.OpenStackConnectionDetailsDto))]
        public JsonElement ConnectionDetails { get; set; }
    }
}
