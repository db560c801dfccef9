/*
 * Server action body with one string property for each action key: "os-start", "os-stop", "pause"
 * and "suspend".
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class VmActionDto
{
    [JsonPropertyName("os-start")]
    public string OsStart { get; set; }

    [JsonPropertyName("os-stop")]
    public string OsStop { get; set; }

    [JsonPropertyName("pause")]
    public string Pause { get; set; }

    [JsonPropertyName("suspend")]
    public string Suspend { get; set; }
}
