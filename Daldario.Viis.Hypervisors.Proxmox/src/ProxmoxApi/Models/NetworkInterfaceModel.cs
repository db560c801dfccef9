using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;

/// <summary>
///     Proxmox network interface properties
/// </summary>
public class NetworkInterfaceModel
{
    /// <summary>
    /// Holds every address of this interface as reported by the guest agent.
    /// </summary>
    [JsonPropertyName("ip-addresses")]
    public IList<IpAddressModel> IpAddresses { get; set; }
}
