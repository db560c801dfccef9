/*
 * Describes one inventory change set: a version number plus lists of inventory objects that were
 * added, modified or removed. In XML each list gets its own wrapper element (addObjects,
 * modifyObjects, removeObjects) holding object items, while JSON writes the same names as arrays;
 * the version goes to an XML attribute and a JSON property, both named version.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory
{
    /// <summary>
    /// Модель обновления инспектора
    /// </summary>
    [XmlRoot("inventoryUpdate")]
    public class InventoryUpdateDto
    {
        /// <summary>
        /// Инициализирует экземпляр класса <see cref="InventoryUpdateDto" />.
        /// </summary>
        public InventoryUpdateDto()
        {
            // All three lists start empty, so an update with no changes still has non-null
            // collections that callers can append to.
            AddObjects = new List<InventoryObjectDto>();
            ModifyObjects = new List<InventoryObjectDto>();
            RemoveObjects = new List<InventoryObjectDto>();
        }

        /// <summary>
        /// Версия объекта
        /// </summary>
        [XmlAttribute("version")]
        [JsonPropertyName("version")]
        public int NextUpdateVersion { get; set; }

        /// <summary>
        /// Созданные объекты
        /// </summary>
        [XmlArray("addObjects")]
        [XmlArrayItem("object")]
        [JsonPropertyName("addObjects")]
        public List<InventoryObjectDto> AddObjects { get; set; }

        /// <summary>
        /// Измененные объекты
        /// </summary>
        [XmlArray("modifyObjects")]
        [XmlArrayItem("object")]
        [JsonPropertyName("modifyObjects")]
        public List<InventoryObjectDto> ModifyObjects { get; set; }

        /// <summary>
        /// Удаленные объекты
        /// </summary>
        [XmlArray("removeObjects")]
        [XmlArrayItem("object")]
        [JsonPropertyName("removeObjects")]
        public List<InventoryObjectDto> RemoveObjects { get; set; }
    }
}
