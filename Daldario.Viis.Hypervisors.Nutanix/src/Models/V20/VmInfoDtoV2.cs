/*
 * Holds a VM as returned in Nutanix V2 JSON, mapping snake_case fields such as host_uuid and
 * vm_nics to properties.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models.V20;

public class VmInfoDtoV2
{
    [JsonPropertyName("uuid")]
    public string Uuid
    {
        get;
        set;
    }

    [JsonPropertyName("description")]
    public string Description
    {
        get;
        set;
    }

    [JsonPropertyName("host_uuid")]
    public string HostUuid
    {
        get;
        set;
    }

    [JsonPropertyName("name")]
    public string Name
    {
        get;
        set;
    }

    /// <summary>
    /// Kept as the raw string from the API.
    /// </summary>
    [JsonPropertyName("power_state")]
    public string PowerState
    {
        get;
        set;
    }
    [JsonPropertyName("vm_nics")]
    public NicInfoDtoV2[] VmNics
    {
        get;
        set;
    }
}
