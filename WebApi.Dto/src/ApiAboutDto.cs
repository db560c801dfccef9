/*
 * Describes an API by name, version and product with its supported versions, written as attributes
 * and repeated elements of an "about" XML element, or as JSON with the same names.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto;

[XmlRoot(ElementName = "about")]
public class ApiAboutDto
{
    [XmlAttribute("name")]
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [XmlAttribute("version")]
    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [XmlAttribute("product")]
    [JsonPropertyName("product")]
    public string? Product { get; set; }

    /// <summary>
    /// Repeated "supportedApi" elements sit directly under "about".
    /// </summary>
    [XmlElement(ElementName = "supportedApi")]
    [JsonPropertyName("supportedApi")]
    public ApiAboutSupportedVersionDto[]? SupportedApi { get; set; }
}
