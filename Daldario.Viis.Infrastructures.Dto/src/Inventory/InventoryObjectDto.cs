using Common.Attributes;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory
{
    /// <summary>
    /// Объект инспектора
    /// </summary>
    [XmlRoot("object")]
    public class InventoryObjectDto
    {
        /// <summary>
        /// Инициализирует экземпляр класса <see cref="InventoryObjectDto" />.
        /// </summary>
        public InventoryObjectDto()
        {
            // Properties starts as an empty list, so code that reads or appends to it needs no
            // null check. XmlSerializer appends each property element it reads to this list. A
            // JSON payload can still set the whole list to null with an explicit null value.
            Properties = new List<PropertyDto>();
        }

        /// <summary>
        /// Идентификатор объекта
        /// </summary>
        [XmlAttribute("id")]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        /// <summary>
        /// Идентификатор родительского объекта
        /// </summary>
        [XmlAttribute("parentId")]
        [JsonPropertyName("parentId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(false, false, true)]
        public string ParentId { get; set; }

        /// <summary>
        /// Тип объекта
        /// </summary>
        [XmlAttribute("type")]
        [JsonPropertyName("type")]
        [WrappingEnum(typeof(InventoryObjectType))]
        public string Type { get; set; }

        /// <summary>
        /// Список свойств объекта
        /// </summary>
        [XmlElement("property")]
        [JsonPropertyName("properties")]
        public List<PropertyDto> Properties { get; set; }
    }
}
