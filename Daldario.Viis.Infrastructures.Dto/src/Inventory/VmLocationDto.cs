/*
 * JSON shapes for where VMs are placed and what that place offers. A location holds its resources
 * as an untyped object, which is either the common resource shape or the OpenStack one; networks
 * and storages have their own small shapes.
 */
using Common.Attributes;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory
{
    /// <summary>
    /// Расположение виртуальных машин (хост, проект или домен OpenStack).
    /// </summary>
    public class VmLocationDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Type and State are free strings with no WrappingEnum, so nothing in this DTO ties their
        /// values to an enum.
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("parentId")]
        public string ParentId { get; set; }

        [JsonPropertyName("state")]
        public string State { get; set; }

        /// <summary>
        /// Ресурсы расположения; только в полном выводе.
        /// </summary>
        [JsonPropertyName("resources")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [DescribedDynamicType(typeof(CommonVmLocationResourcesDto))]
        [DescribedDynamicType(typeof(OpenStack.OpenStackVmLocationResourcesDto))]
        public object Resources { get; set; }
    }

    /// <summary>
    /// Сеть.
    /// </summary>
    public class NetworkDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Хранилище.
    /// </summary>
    public class StorageDto
    {
        /// <summary>
        /// Unlike NetworkDto, a storage also reports FreeSpace. That field is a non-nullable long,
        /// so an unset value is written as 0 rather than null.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Свободное место в байтах.
        /// </summary>
        [JsonPropertyName("freeSpace")]
        public long FreeSpace { get; set; }
    }
}
