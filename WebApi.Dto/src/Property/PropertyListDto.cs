/*
 * Lists properties; XML repeats a property element per entry with no wrapper, while JSON writes
 * one properties array.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto.Property;

[XmlRoot(ElementName = "properties")]
public class PropertyListDto
{
    [XmlElement("property")]
    [JsonPropertyName("properties")]
    public List<PropertyDto>? Items { get; set; }
}
