/*
 * Holds one named property: the name is an XML attribute and the value is the element's text, and
 * DisplayName sets ConfigPropertyDto.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto.Property;

[XmlRoot(ElementName = "property")]
[DisplayName("ConfigPropertyDto")]
public class PropertyDto
{
    [XmlAttribute("name")]
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [XmlText]
    [JsonPropertyName("value")]
    public string? Value { get; set; }
}
