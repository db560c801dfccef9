/*
 * Describes the admin connection of an infrastructure as JSON. It holds status and problem code as
 * strings tied to Virtualization3 infrastructure enums, an optional error message, and raw JSON
 * details that may take the Xen or OpenStack connection details shape.
 */
using Common.Attributes;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    public class AdminConnectionInfoDto
    {
        [JsonPropertyName("status")]
        [WrappingEnum(typeof(Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus))]
        public string Status { get; set; }

        [JsonPropertyName("connectionError")]
        [WrappingEnum(typeof(Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode))]
        public string Error { get; set; }

        /// <summary>
        /// Left out of the output while null.
        /// </summary>
        [JsonPropertyName("errorMessage")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(all: false, read: false, write: true)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Held as a JsonElement so either details shape passes through unchanged;
        /// WhenWritingDefault drops it when the element is default, whose ValueKind is Undefined.
        /// </summary>
        [JsonPropertyName("details")]
        [JsonIgnore(Condition =  JsonIgnoreCondition.WhenWritingDefault)]
        [PropertyMetadata(all: false, read: false, write: true)]
        [DescribedDynamicType(typeof(Xen.XenConnectionDetailsDto))]
        [DescribedDynamicType(typeof(OpenStack.OpenStackConnectionDetailsDto))]
        public JsonElement ConnectionDetails { get; set; }
    }
}
