using System.Text.Json;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;

/// <summary>
///     Proxmox virtual machine configuration.
/// </summary>
public class VirtualMachineConfigModel
{
    /// <summary>
    ///     VM description
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; }

    /// <summary>
    ///     Hard disk description.
    /// </summary>
    /// <remarks>
    ///     For example "storage:vm-100-disk-0,size=12G"
    /// </remarks>
    [JsonPropertyName("virtio0")]
    public string HardDisk { get; set; }

    /// <summary>
    ///     All entries, not present above.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> Data { get; set; }
}
