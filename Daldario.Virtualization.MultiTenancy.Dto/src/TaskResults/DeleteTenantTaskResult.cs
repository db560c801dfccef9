using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto.TaskResults;

/// <summary>
/// The name and user data of the tenant that a delete-tenant task removed.
/// </summary>
[XmlRoot("tenant")]
public class DeleteTenantTaskResult
{
    [JsonPropertyName("name")]
    [XmlElement("name")]
    public string? Name { get; set; }

    [JsonPropertyName("userData")]
    [XmlElement("userData")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? UserData { get; set; }
}
