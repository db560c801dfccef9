/*
 * Carries a V3 protection report in JSON with camelCase keys: a start value, send and poll
 * periods, and the agents it covers. Every field may be null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto;

public class AgentProtectionPeriodListV3Dto
{
    [JsonPropertyName("start")]
    public string? Start { get; set; }

    [JsonPropertyName("sendPeriod")]
    public uint? SendPeriod { get; set; }

    [JsonPropertyName("pollPeriod")]
    public uint? PollPeriod { get; set; }

    [JsonPropertyName("agents")]
    public List<AgentV3Dto>? Agents { get; set; }
}
