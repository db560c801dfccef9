/*
 * JSON shapes for networks, ports with their fixed addresses and security groups, and security
 * group records.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class NetworkDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Nullable so a missing key stays null and can be told apart from an explicit false.
    /// </summary>
    [JsonPropertyName("port_security_enabled")]
    public bool? PortSecurityEnabled { get; set; }
}

public class PortDetailsDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("network_id")]
    public string NetworkId { get; set; }

    [JsonPropertyName("port_security_enabled")]
    public bool? PortSecurityEnabled { get; set; }

    /// <summary>
    /// Only the group ids, not full group records.
    /// </summary>
    [JsonPropertyName("security_groups")]
    public string[] SecurityGroupIds { get; set; }

    /// <summary>
    /// Null when the key is absent from the response.
    /// </summary>
    [JsonPropertyName("fixed_ips")]
    public IpInfoDto[] FixedIps { get; set; }

    [JsonPropertyName("mac_address")]
    public string MacAddress { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }
}

public class SecurityGroupDetailsDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("project_id")]
    public string ProjectId { get; set; }
}
