/*
 * JSON shapes for the Keystone identity service, read and written by System.Text.Json: token
 * details with the service catalog and its endpoints, user credentials with domain scope, project
 * scope, domain and project records, and API version entries with their links.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class TokenDetailsDto
{
    /// <summary>
    /// Both timestamps stay as the raw JSON strings; a caller that compares times must parse them
    /// itself.
    /// </summary>
    [JsonPropertyName("issued_at")]
    public string IssuedAt { get; set; }

    [JsonPropertyName("expires_at")]
    public string ExpiredAt { get; set; }

    /// <summary>
    /// Null when the response has no catalog key; each entry groups endpoints under one service
    /// type.
    /// </summary>
    [JsonPropertyName("catalog")]
    public CatalogDto[] Catalogs { get; set; }
}

public class CatalogDto
{
    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("endpoints")]
    public EndpointDto[] Endpoints { get; set; }
}

public class EndpointDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("url")]
    public string Url { get; set; }

    [JsonPropertyName("region")]
    public string Region { get; set; }

    [JsonPropertyName("region_id")]
    public string RegionId { get; set; }

    /// <summary>
    /// The JSON key is a C# keyword, so the property takes another name.
    /// </summary>
    [JsonPropertyName("interface")]
    public string InterfaceType { get; set; }
}

public class UserDto
{
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("domain")]
    public DomainScopedInfoDto Domain { get; set; }

    /// <summary>
    /// Holds the password in plain text, and it is serialized along with the rest of the object.
    /// </summary>
    [JsonPropertyName("password")]
    public string Password { get; set; }
}

public class DomainScopedInfoDto
{
    /// <summary>
    /// With default serializer options a null Id or Name is still written, as a JSON null.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }
}

public class ProjectScopedInfoDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("domain")]
    public DomainScopedInfoDto Domain { get; set; }
}

public class DomainDetailsDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }
}

public class ProjectDetailsDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("is_domain")]
    public bool IsDomain { get; set; }

    [JsonPropertyName("domain_id")]
    public string DomainId { get; set; }

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonPropertyName("parent_id")]
    public string ParentId { get; set; }
}

public class ServiceVersionDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("links")]
    public ServiceLinkDto[] ServiceLinks { get; set; }
}
