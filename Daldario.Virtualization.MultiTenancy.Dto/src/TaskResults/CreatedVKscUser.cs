using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto.TaskResults;

/// <summary>
/// The user created for a tenant's virtual server; only its name is returned.
/// </summary>
[XmlRoot("user")]
public class CreatedVKscUser
{
    [JsonPropertyName("name")]
    [XmlElement("name")]
    public string? Name { get; set; }
}
