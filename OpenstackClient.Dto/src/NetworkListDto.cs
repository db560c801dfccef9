/*
 * Network listing, with its array under "networks" and its links under "networks_links".
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class NetworkListDto
{
    [JsonPropertyName("networks")]
    public NetworkDto[] Networks { get; set; }

    [JsonPropertyName("networks_links")]
    public ServiceLinkDto[] Links { get; set; }
}
