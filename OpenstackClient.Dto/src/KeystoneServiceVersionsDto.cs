/*
 * Unlike ServiceVersionsDto, "versions" here is an object whose array sits under "values", while
 * "version" holds a single entry.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class KeystoneServiceVersionsDto
{
    [JsonPropertyName("versions")]
    public KeystoneMultipleVersions Versions { get; set; }

    [JsonPropertyName("version")]
    public ServiceVersionDto Version { get; set; }
}

public class KeystoneMultipleVersions
{
    [JsonPropertyName("values")]
    public ServiceVersionDto[] Values { get; set; }
}
