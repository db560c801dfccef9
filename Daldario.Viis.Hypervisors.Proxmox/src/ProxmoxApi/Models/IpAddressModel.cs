using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;

/// <summary>
///     Proxmox properties of IP address
/// </summary>
public class IpAddressModel
{
    /// <summary>
    /// Maps the hyphenated JSON key that the guest agent reports.
    /// </summary>
    [JsonPropertyName("ip-address")]
    public string IpAddress { get; set; }
}
