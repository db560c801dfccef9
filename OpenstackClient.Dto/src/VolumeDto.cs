/*
 * A single volume, with its details wrapped under "volume".
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class VolumeDto
{
    [JsonPropertyName("volume")]
    public VolumeDetailsDto VolumeDetails { get; set; }
}
