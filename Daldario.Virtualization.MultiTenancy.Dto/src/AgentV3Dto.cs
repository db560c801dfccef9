/*
 * Pairs an agent identifier with its protection periods; the JSON key protectionPeriodsInfo binds
 * to the ProtectionInfo property despite the differing name.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto;

public class AgentV3Dto
{
    [JsonPropertyName("agentUuid")]
    public string? AgentUuid { get; set; }

    [JsonPropertyName("protectionPeriodsInfo")]
    public List<AgentProtectionPeriodV3Dto>? ProtectionInfo { get; set; }
}
