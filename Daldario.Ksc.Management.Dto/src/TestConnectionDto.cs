namespace Daldario.Ksc.Management.Dto
{
    using System.Text.Json.Serialization;
    using System.Xml.Serialization;

    using Common.Attributes;

    using Daldario.Ksc.Management.Model;

    /// <summary>
    /// Test Connection data transfer object for internal use
    /// </summary>
    [XmlRoot(ElementName = "kscTestConnectionResult")]
    public class TestConnectionDto
    {
        /// <summary>
        /// Status
        /// </summary>
        [XmlElement(ElementName = "status")]
        [JsonPropertyName("status")]
        [WrappingEnum(typeof(KscTestConnectionStatus))]
        public string Status { get; set; }

        /// <summary>
        /// Message
        /// </summary>
        [XmlElement(ElementName = "message")]
        [JsonPropertyName("message")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(isNullable: true)]
        public string Message { get; set; }
    }
}
