/*
 * JSON shape of an infrastructure VM with its state and, when present, its network adapters. The
 * adapters stay raw JSON elements so that one property can hold either the common adapter shape or
 * the OpenStack one, both named by DescribedDynamicType.
 */
using Common.Attributes;
using Daldario.Viis.Hypervisors.Core;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory
{
    /// <summary>
    /// Виртуальная машина инфраструктуры.
    /// </summary>
    public class VmDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("parentId")]
        public string ParentId { get; set; }

        [JsonPropertyName("isSvm")]
        public bool IsSvm { get; set; }

        /// <summary>
        /// Dropped from the JSON when null, unlike Id, Name or ParentId, which are written as null.
        /// </summary>
        [JsonPropertyName("svmVersion")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string SvmVersion { get; set; }

        /// <summary>
        /// A string rather than the enum; WrappingEnum ties its allowed values to
        /// VirtualMachineState.
        /// </summary>
        [JsonPropertyName("state")]
        [WrappingEnum(typeof(VirtualMachineState))]
        public string State { get; set; }

        /// <summary>
        /// Сетевые адаптеры: для OpenStack в форме <see cref="OpenStack.OpenStackVmNetworkAdapterDto"/>.
        /// </summary>
        [JsonPropertyName("networkAdapters")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [DescribedDynamicType(typeof(VmNetworkAdapterDto))]
        [DescribedDynamicType(typeof(OpenStack.OpenStackVmNetworkAdapterDto))]
        public JsonElement[] NetworkAdapters { get; set; }
    }

    /// <summary>
    /// Сетевой адаптер ВМ: сеть, к которой он подключен.
    /// </summary>
    public class VmNetworkAdapterDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
