/*
 * A single port wrapped under "port", plus an entry that pairs an IP address with the ID of its
 * subnet.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class PortDto
{
    [JsonPropertyName("port")]
    public PortDetailsDto PortDetails { get; set; }
}

public class IpInfoDto
{
    [JsonPropertyName("ip_address")]
    public string Ip { get; set; }

    [JsonPropertyName("subnet_id")]
    public string SubnetUuid { get; set; }
}
