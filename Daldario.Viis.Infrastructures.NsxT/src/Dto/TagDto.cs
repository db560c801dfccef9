/*
 * Maps one JSON tag object, a scope paired with a tag value.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.NsxT.Dto;

public class TagDto
{
    [JsonPropertyName("scope")]
    public string Scope { get; set; }

    [JsonPropertyName("tag")]
    public string Tag { get; set; }
}
