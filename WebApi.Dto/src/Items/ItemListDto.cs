/*
 * Lists items; XML repeats an item element per entry directly under items, while JSON writes one
 * items array.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace WebApi.Dto.Items;

[XmlRoot(ElementName = "items")]
public class ItemListDto
{
    [XmlElement(ElementName = "item")]
    [JsonPropertyName("items")]
    public List<ItemDto>? Items { get; set; }
}
