/*
 * Top-level create-server body. Scheduler hints sit beside "server" under "os:scheduler_hints",
 * and the server group ID goes under "group".
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class CreateVmDto
{
    [JsonPropertyName("server")]
    public CreateVmDetailsDto VmDetails { get; set; }

    [JsonPropertyName("os:scheduler_hints")]
    public SchedulerHintsDto SchedulerHints { get; set; }
}

public class SchedulerHintsDto
{
    [JsonPropertyName("group")]
    public string ServerGroup { get; set; }
}
