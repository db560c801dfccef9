/*
 * Carries one certificate validation rule: an address, written as an XML attribute, and a
 * thumbprint, written as a child element.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto.Certificates;

[XmlRoot(ElementName = "certificateValidationRule")]
public class CertificateValidationRuleDto
{
    [XmlAttribute(AttributeName = "address")]
    [JsonPropertyName("address")]
    public string? Address { get; set; }

    [XmlElement(ElementName = "thumbprint")]
    [JsonPropertyName("thumbprint")]
    public string? Thumbprint { get; set; }
}
