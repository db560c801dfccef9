/*
 * Reports whether a certificate was accepted, plus optional lists of warning and error status
 * names, for both XML and JSON output.
 */
using Common.Attributes;
using CertificateHelper.Enums;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto.Certificates;

[XmlRoot(ElementName = "viisValidationResult")]
public class ViisValidationResultDto
{
    public ViisValidationResultDto() { }

    [XmlElement(ElementName = "isAccepted")]
    [JsonPropertyName("isAccepted")]
    public bool IsAccepted { get; set; }

    /// <summary>
    /// In XML each warning becomes a certificateStatus element inside a validationWarnings wrapper,
    /// and the strings are tagged with CertificateValidationStatus through WrappingEnum.
    /// </summary>
    [XmlArray("validationWarnings")]
    [XmlArrayItem("certificateStatus")]
    [JsonPropertyName("validationWarnings")]
    [PropertyMetadata(metadata: false, required: false, generated: true)]
    [WrappingEnum(typeof(CertificateValidationStatus))]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string[]? ValidationWarnings { get; set; }

    /// <summary>
    /// Uses the same layout as the warnings, under validationErrors; a null array drops the JSON
    /// key, but an empty array is still written.
    /// </summary>
    [XmlArray("validationErrors")]
    [XmlArrayItem("certificateStatus")]
    [JsonPropertyName("validationErrors")]
    [PropertyMetadata(metadata: false, required: false, generated: true)]
    [WrappingEnum(typeof(CertificateValidationStatus))]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string[]? ValidationErrors { get; set; }
}
