/*
 * Volume type listing, with its array under "volume_types" and its links under
 * "volume_type_links".
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class VolumeTypesListDto
{
    [JsonPropertyName("volume_types")]
    public VolumeTypeDetailsDto[] VolumeTypes { get; set; }

    [JsonPropertyName("volume_type_links")]
    public ServiceLinkDto[] Links { get; set; }
}
