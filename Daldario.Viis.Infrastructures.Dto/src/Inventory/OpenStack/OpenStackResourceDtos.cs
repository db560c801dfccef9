/*
 * JSON shapes of OpenStack resources. Flavors carry their sizes and the security VM versions they
 * fit. Security groups, server groups and volume types carry only an id and a name.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory.OpenStack
{
    /// <summary>
    /// Шаблон конфигурации ВМ.
    /// </summary>
    public class FlavorDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, as are RAM and disk, so a size the source leaves unset is written as null
        /// rather than 0.
        /// </summary>
        [JsonPropertyName("vcpus")]
        public int? VCpus { get; set; }

        /// <summary>
        /// The units differ: RAM is in megabytes and disk in gigabytes, so a flavor with 4096 here
        /// has 4 GB of memory.
        /// </summary>
        [JsonPropertyName("ram")]
        public long? RamInMegabytes { get; set; }

        [JsonPropertyName("disk")]
        public int? DiskInGigabytes { get; set; }

        /// <summary>
        /// Версии ВМ безопасности, для которых подходит шаблон.
        /// </summary>
        [JsonPropertyName("suitableForSvmVersions")]
        public string[] SuitableForSvmVersions { get; set; }
    }

    /// <summary>
    /// Группа безопасности.
    /// </summary>
    public class SecurityGroupDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Группа серверов.
    /// </summary>
    public class ServerGroupDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Тип хранилища.
    /// </summary>
    public class VolumeTypeDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
