using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto;

/// <summary>
/// The user of a tenant's virtual server, as VKscDto carries it.
/// </summary>
[XmlRoot("user")]
public class VKscUserDto
{
    [JsonPropertyName("name")]
    [XmlElement("name")]
    public string? Name { get; set; }
}
