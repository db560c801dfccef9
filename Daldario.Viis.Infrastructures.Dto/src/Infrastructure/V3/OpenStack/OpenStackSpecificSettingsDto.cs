using Common.Attributes;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.OpenStack
{
    /// <summary>
    /// Настройки подключения, особые для OpenStack.
    /// </summary>
    public class OpenStackSpecificSettingsDto
    {
        /// <summary>
        /// Протокол подключения к Keystone (http или https).
        /// </summary>
        [JsonPropertyName("protocol")]
        public string Protocol { get; set; }

        [JsonPropertyName("regionId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(false, false, true)]
        public string RegionId { get; set; }
    }

    /// <summary>
    /// Служба OpenStack в регионе и состояние подключения к ней.
    /// </summary>
    public class InfrastructureServiceDto
    {
        [JsonPropertyName("address")]
        public string Address { get; set; }

        [JsonPropertyName("protocol")]
        public string Protocol { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; }

        [JsonPropertyName("status")]
        [WrappingEnum(typeof(Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus))]
        public string ConnectionStatus { get; set; }

        [JsonPropertyName("connectionError")]
        [WrappingEnum(typeof(Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode))]
        public string ConnectionError { get; set; }
    }
}
