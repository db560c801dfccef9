/*
 * Security group listing, with its array under "security_groups" and its links under
 * "security_groups_links".
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class SecurityGroupDetailsListDto
{
    [JsonPropertyName("security_groups")]
    public SecurityGroupDetailsDto[] SecurityGroups { get; set; }

    [JsonPropertyName("security_groups_links")]
    public ServiceLinkDto[] Links { get; set; }
}
