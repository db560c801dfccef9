/*
 * JSON shapes for block storage volumes and volume types.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class VolumeDetailsDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    /// <summary>
    /// Nullable so a volume read without a size key keeps null rather than 0.
    /// </summary>
    [JsonPropertyName("size")]
    public int? Size { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// This key is camelCase unlike the others, and default System.Text.Json matching is
    /// case-sensitive, so it must stay exactly as written.
    /// </summary>
    [JsonPropertyName("imageRef")]
    public string ImageRef { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("volume_type")]
    public string VolumeType { get; set; }

    [JsonPropertyName("availability_zone")]
    public string AvailabilityZone { get; set; }
}

public class VolumeTypeDetailsDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }
}
