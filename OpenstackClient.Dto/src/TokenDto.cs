/*
 * Wraps the token details read from "token".
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class TokenDto
{
    [JsonPropertyName("token")]
    public TokenDetailsDto Token { get; set; }

    /// <summary>
    /// Excluded from JSON, so any value is set in code.
    /// </summary>
    [JsonIgnore]
    public string AuthToken;
}
