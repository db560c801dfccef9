/*
 * Lists accounts; XML repeats an account element per entry directly under accounts, while JSON
 * writes one accounts array.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto.User;

[XmlRoot(ElementName = "accounts")]
public class UserListDto
{
    [XmlElement(ElementName = "account")]
    [JsonPropertyName("accounts")]
    public List<UserDto>? Items { get; set; }
}
