using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

/// <summary>
/// One VM record; its id path joins cluster, node and vm ids.
/// </summary>
public class VmInfoDto
{
    /// <summary>
    /// Must parse as a GUID or the inventory read fails.
    /// </summary>
    [JsonPropertyName("uuid")]
    public string Uuid { get; set; } = null!;

    [JsonPropertyName("vm_id")]
    public int VmId { get; set; }

    [JsonPropertyName("node_id")]
    public int NodeId { get; set; }

    [JsonPropertyName("cluster_id")]
    public int? ClusterId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = null!;

    /// <summary>
    /// An SVM is recognised by its description.
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; } = null!;

    /// <summary>
    /// RUNNING, STARTING, PAUSED, SUSPENDED, STOPPED or STOPPING.
    /// </summary>
    [JsonPropertyName("status")]
    public string Status { get; set; } = null!;

    /// <summary>
    /// INSTALLED or OUTDATED while the guest tools run.
    /// </summary>
    [JsonPropertyName("guest_tools_state")]
    public string GuestToolsState { get; set; } = null!;
}
