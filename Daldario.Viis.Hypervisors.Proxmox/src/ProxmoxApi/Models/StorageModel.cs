/*
 * Deserialization target for one entry of the storage list returned by the API.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;

/// <summary>
///     Properties of the Proxmox storage
/// </summary>
public class StorageModel
{
    [JsonPropertyName("type")]
    public string StorageType { get; set; }

    [JsonPropertyName("storage")]
    public string Storage { get; set; }

    /// <summary>
    /// Nullable, so an entry without avail becomes null rather than zero.
    /// </summary>
    [JsonPropertyName("avail")]
    public long? AvailableMemory { get; set; }
}
