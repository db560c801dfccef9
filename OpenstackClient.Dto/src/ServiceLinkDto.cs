/*
 * One link entry: its href and its rel, stored as Address and RelationType.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class ServiceLinkDto
{
    [JsonPropertyName("href")]
    public string Address { get; set; }

    [JsonPropertyName("rel")]
    public string RelationType { get; set; }
}
