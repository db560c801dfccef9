/*
 * Server group listing. The links key is the singular "server_group_links", unlike the plural
 * array key.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class ServerGroupDetailsListDto
{
    [JsonPropertyName("server_groups")]
    public ServerGroupDetailsDto[] ServerGroups { get; set; }

    [JsonPropertyName("server_group_links")]
    public ServiceLinkDto[] Links { get; set; }
}
