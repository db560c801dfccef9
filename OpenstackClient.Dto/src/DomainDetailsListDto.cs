/*
 * Domain listing with its array under "domains" and its links read as string keys to string
 * values.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class DomainDetailsListDto
{
    [JsonPropertyName("domains")]
    public DomainDetailsDto[] Domains { get; set; }

    [JsonPropertyName("links")]
    public Dictionary<string, string> Links { get; set; }
}
