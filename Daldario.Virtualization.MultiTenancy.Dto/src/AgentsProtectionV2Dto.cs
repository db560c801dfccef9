/*
 * Holds the V2 shape of agent protection data: a list with start, send and poll periods and
 * agents, each agent holding an identifier and periods made of a start tick and tick count. Fields
 * mirror the V3 types, but the JSON keys are PascalCase, so with the serializer's default
 * case-sensitive matching the two versions do not read each other's payloads.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto;

public class AgentV2Dto
{
    [JsonPropertyName("AgentUuid")]
    public string? AgentUuid { get; set; }

    [JsonPropertyName("ProtectionInfo")]
    public List<AgentProtectionPeriodV2Dto>? ProtectionInfo { get; set; }
}

public class AgentProtectionPeriodV2Dto
{
    [JsonPropertyName("StartTick")]
    public uint? StartTick { get; set; }

    [JsonPropertyName("TicksCount")]
    public uint? TicksCount { get; set; }
}

public class AgentProtectionPeriodListV2Dto
{
    [JsonPropertyName("Start")]
    public string? Start { get; set; }

    [JsonPropertyName("SendPeriod")]
    public uint? SendPeriod { get; set; }

    [JsonPropertyName("PollPeriod")]
    public uint? PollPeriod { get; set; }

    [JsonPropertyName("Agents")]
    public List<AgentV2Dto>? Agents { get; set; }
}
