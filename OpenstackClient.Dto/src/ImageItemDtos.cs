/*
 * JSON shapes of an image-service listing: one page of images plus a link to the next page.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class ImageDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("disk_format")]
    public string DiskFormat { get; set; }

    [JsonPropertyName("container_format")]
    public string ContainerFormat { get; set; }

    /// <summary>
    /// Kept as the raw string the service sends, such as public or private.
    /// </summary>
    [JsonPropertyName("visibility")]
    public string Visibility { get; set; }
}

public class ImageListDto
{
    /// <summary>
    /// Holds only the images of this page.
    /// </summary>
    [JsonPropertyName("images")]
    public ImageDto[] Images { get; set; }

    /// <summary>
    /// Link to the next page, relative to the service root.
    /// </summary>
    [JsonPropertyName("next")]
    public string Next { get; set; }
}
