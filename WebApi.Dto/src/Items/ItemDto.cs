/*
 * Holds one keyed string value with the time it last changed; Host is left out of both XML and
 * JSON.
 */
using Common.Attributes;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto.Items;

[XmlRoot(ElementName = "item")]
public class ItemDto
{
    [XmlAttribute(AttributeName = "key")]
    [JsonPropertyName("key")]
    public string? Key { get; set; }

    /// <summary>
    /// XmlText makes the value the element's text content rather than an attribute or child
    /// element.
    /// </summary>
    [XmlText]
    [JsonPropertyName("value")]
    public string? Value { get; set; }

    /// <summary>
    /// Stored as a uint, so the timestamp can never be negative.
    /// </summary>
    [XmlAttribute(AttributeName = "timestamp")]
    [JsonPropertyName("timestamp")]
    [PropertyMetadata(metadata: false, required: true, generated: false)]
    public uint LastChangeTimeInUnixTime { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public string? Host { get; set; }
}
