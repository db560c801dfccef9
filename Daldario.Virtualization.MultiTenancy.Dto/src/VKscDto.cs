/*
 * Maps a vKsc to JSON with a numeric id and to XML with the id as a text attribute, both backed by
 * Id.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto;

[XmlRoot("vKsc")]
public class VKscDto
{
    [JsonPropertyName("id")]
    [XmlIgnore]
    public int? Id { get; set; }

    [JsonIgnore]
    [XmlAttribute("id")]
    public string? IdString
    {
        get => Id?.ToString();
        // TryParse turns null, empty or non-numeric text into a null Id instead of throwing; for
        // example "12a" yields null.
        set => Id = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : null;
    }

    [JsonPropertyName("user")]
    [XmlElement("user")]
    public VKscUserDto? User { get; set; }
}
