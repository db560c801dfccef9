/*
 * Project listing with its array under "projects" and its links read as string keys to string
 * values.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class ProjectDetailsListDto
{
    [JsonPropertyName("projects")]
    public ProjectDetailsDto[] Projects { get; set; }

    [JsonPropertyName("links")]
    public Dictionary<string, string> Links { get; set; }
}
