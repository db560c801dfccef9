namespace Daldario.Ksc.Management.Dto
{
    using System.Text.Json.Serialization;
    using System.Xml.Serialization;

    using Common.Attributes;

    using Model.ConnectionStatus;

    /// <summary>
    /// Connection Server status data transfer object for internal use
    /// </summary>
    [XmlRoot(ElementName = "connectionStatus")]
    public class ConnectionStatusDto
    {
        /// <summary>
        /// Connection status
        /// </summary>
        [XmlElement(ElementName = "state")]
        [JsonPropertyName("state")]
        [WrappingEnum(typeof(ConnectionState))]
        public string State { get; set; }

        /// <summary>
        /// Connection reason
        /// </summary>
        [XmlElement(ElementName = "cause")]
        [JsonPropertyName("cause")]
        [WrappingEnum(typeof(ConnectionStateReason))]
        public string Cause { get; set; }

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
