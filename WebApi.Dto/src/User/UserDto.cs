/*
 * Describes one account: the user name, an optional password and the roles, all written as
 * attributes of an XML account element.
 */
using Common.Attributes;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto.User;

[XmlRoot(ElementName = "account")]
public class UserDto
{
    [XmlAttribute("user")]
    [JsonPropertyName("user")]
    [PropertyMetadata(metadata: false, required: true, generated: false)]
    public string? Name { get; set; }

    /// <summary>
    /// The password is left out of JSON output when it is null, and it is flagged as generated and
    /// not required.
    /// </summary>
    [XmlAttribute("password")]
    [JsonPropertyName("password")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [PropertyMetadata(metadata: false, required: false, generated: true)]
    public string? Password { get; set; }

    /// <summary>
    /// The XML attribute is named role but the JSON key is roles; both hold a single string.
    /// </summary>
    [XmlAttribute("role")]
    [JsonPropertyName("roles")]
    [PropertyMetadata(metadata: false, required: true, generated: false)]
    public string? Roles { get; set; }
}
