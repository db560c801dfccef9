/*
 * Wraps certificate validation rules; XML writes each rule as a repeated certificateValidationRule
 * element directly under the root, while JSON writes one array.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto.Certificates;

[XmlRoot(ElementName = "certificateValidationRules")]
public class CertificateValidationRulesListDto
{
    [XmlElement(ElementName = "certificateValidationRule")]
    [JsonPropertyName("certificateValidationRules")]
    public CertificateValidationRuleDto[]? Rules { get; set; }
}
