/*
 * Request body for issuing an identity token, nested as auth, then identity and scope, so the JSON
 * mirrors this class tree one object per level. The identity lists method names in Methods and
 * carries the matching Password or Token object. The scope holds a system, domain or project
 * entry.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class AuthDto
{
    [JsonPropertyName("auth")]
    public AuthDetailsDto AuthDetails { get; set; }
}

public class AuthDetailsDto
{
    [JsonPropertyName("identity")]
    public AuthIdentityDto Identity { get; set; }

    [JsonPropertyName("scope")]
    public ScopeDto Scope { get; set; }
}

public class AuthIdentityDto
{
    [JsonPropertyName("methods")]
    public string[] Methods { get; set; }

    [JsonPropertyName("password")]
    public AuthIdentityPasswordDto Password { get; set; }

    [JsonPropertyName("token")]
    public AuthIdentityTokenDto Token { get; set; }
}

public class AuthIdentityPasswordDto
{
    [JsonPropertyName("user")]
    public UserDto User { get; set; }
}

public class AuthIdentityTokenDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }
}

public class ScopeDto
{
    [JsonPropertyName("system")]
    public SystemScopedInfoDto System { get; set; }

    [JsonPropertyName("domain")]
    public DomainScopedInfoDto Domain { get; set; }

    [JsonPropertyName("project")]
    public ProjectScopedInfoDto Project { get; set; }
}

public class SystemScopedInfoDto
{
    /// <summary>
    /// A plain bool, so when it is not set it is written as false rather than left out.
    /// </summary>
    [JsonPropertyName("all")]
    public bool All { get; set; }
}
