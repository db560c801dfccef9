/*
 * Describes one agent protection period as an optional start tick and tick count, under camelCase
 * JSON keys.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto;

public class AgentProtectionPeriodV3Dto
{
    [JsonPropertyName("startTick")]
    public uint? StartTick { get; set; }

    [JsonPropertyName("ticksCount")]
    public uint? TicksCount { get; set; }
}
