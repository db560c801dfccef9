/*
 * Envelope for every API reply, with the payload under "data".
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Proxmox.Dto;

public class ProxmoxResponseDto<T>
{
    [JsonPropertyName("data")]
    public T Data { get; set; }
}
