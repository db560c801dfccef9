/*
 * Reads and writes a created vKsc in XML or JSON, carrying the id as text on the wire while Id
 * keeps the parsed integer.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto.TaskResults;

[XmlRoot("vKsc")]
public class CreatedVKsc
{
    [JsonPropertyName("id")]
    [XmlAttribute("id")]
    public string? IdString
    {
        get => Id?.ToString();
        // Null clears Id; non-numeric text makes int.Parse throw, so a bad id fails the whole
        // deserialization instead of being dropped.
        set => Id = value is not null ? int.Parse(value, CultureInfo.InvariantCulture) : null;
    }

    [JsonIgnore]
    [XmlIgnore]
    public int? Id { get; set; }

    [JsonPropertyName("user")]
    [XmlElement("user")]
    public CreatedVKscUser? User { get; set; }
}
