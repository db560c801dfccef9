/*
 * Version discovery body in which "versions" is a plain array and "version" is a single entry.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class ServiceVersionsDto
{
    [JsonPropertyName("versions")]
    public ServiceVersionDto[] Versions { get; set; }

    [JsonPropertyName("version")]
    public ServiceVersionDto Version { get; set; }
}
