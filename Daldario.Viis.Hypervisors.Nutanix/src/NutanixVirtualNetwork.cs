/*
 * Adapts a v2.0 network to IVirtualNetwork and classifies its type once at construction from its
 * IP config. Equality compares names only, not uuids.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Nutanix.Models.V20;

namespace Daldario.Viis.Hypervisors.Nutanix;

public class NutanixVirtualNetwork : IVirtualNetwork
{
    public NutanixVirtualNetwork(NetworkDtoV2 network)
    {
        Id = network.Uuid;
        Name = network.Name;

        var ipConfig = network.IpConfig;

        // No network address means unmanaged. With an address, a non-empty pool list means DHCP
        // and anything else means static IP. IpConfig itself must not be null.
        if (ipConfig.NetworkAddress == null)
        {
            Type = NutanixNetworkType.Unmanaged;
        }
        else if (ipConfig.PoolList?.Any() == true)
        {
            Type = NutanixNetworkType.ManagedDhcp;
        }
        else
        {
            Type = NutanixNetworkType.ManagedStaticIp;
        }
    }

    public string Id { get; }
    public string Name { get; }

    public NutanixNetworkType Type { get; }

    public bool Equals(IVirtualNetwork other) => Name == other?.Name;
}
