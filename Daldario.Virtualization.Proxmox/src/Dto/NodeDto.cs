/*
 * One node, whose NodeName is used to build each per-node request path.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Proxmox.Dto;

public class NodeDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("node")]
    public string NodeName { get; set; }
}
