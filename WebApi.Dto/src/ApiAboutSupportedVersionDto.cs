/*
 * One supported API version and its location: attributes of a "supportedApi" element in XML,
 * same-named properties in JSON.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto;

[XmlRoot(ElementName = "supportedApi")]
public class ApiAboutSupportedVersionDto
{
    [XmlAttribute("version")]
    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [XmlAttribute("location")]
    [JsonPropertyName("location")]
    public string? Location { get; set; }
}
