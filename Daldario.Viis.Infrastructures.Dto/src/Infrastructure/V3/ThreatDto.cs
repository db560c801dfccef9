/*
 * A threat record that serializes to JSON and to XML; in XML it is a "threat" element carrying
 * type and timestamp as attributes.
 */
using System.Xml.Serialization;
using Common.Attributes;
using Daldario.Viis.Infrastructures.Model.Threat;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3;

[XmlRoot("threat")]
public class ThreatDto
{
    [XmlAttribute("type")]
    [JsonPropertyName("type")]
    [WrappingEnum(typeof(ThreatType))]
    public string Type { get; set; }

    [XmlAttribute("timestamp")]
    [JsonPropertyName("timestamp")]
    public long Timestamp { get; set; }
}
