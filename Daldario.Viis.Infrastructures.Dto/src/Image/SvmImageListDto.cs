/*
 * Wraps an array of image DTOs under the JSON key "images".
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Image;

public class SvmImageListDto
{
    [JsonPropertyName("images")]
    public SvmImageDto[] SvmImages { get; set; }
}
