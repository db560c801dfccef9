using Common.Attributes;
using Daldario.Virtualization.Models.Inventory;
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory
{
    /// <summary>
    /// Свойство объекта инспектора
    /// </summary>
    [XmlRoot("property")]
    [DisplayName("InventoryPropertyDto")]
    public class PropertyDto
    {
        /// <summary>
        /// Имя свойства
        /// </summary>
        [XmlAttribute("name")]
        [JsonPropertyName("name")]
        [WrappingEnum(typeof(PropertyKey))]
        public string Name { get; set; }

        /// <summary>
        /// Значение свойства
        /// </summary>
        [XmlText]
        [JsonPropertyName("value")]
        public string Value { get; set; }
    }
}
