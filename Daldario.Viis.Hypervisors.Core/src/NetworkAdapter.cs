/*
 * Immutable description of a network adapter: the attached network plus an optional MAC address
 * and VLAN id. The shorter constructors fill the omitted values with empty Maybe values.
 */
using Daldario.Viis.Hypervisors.Common;

namespace Daldario.Viis.Hypervisors.Core;

public sealed class NetworkAdapter : INetworkAdapter
{
    public NetworkAdapter(IVirtualNetwork attachedNetwork)
        : this(attachedNetwork, new Maybe<string>())
    {
    }

    public NetworkAdapter(IVirtualNetwork attachedNetwork, Maybe<string> macAddress)
        : this(attachedNetwork, macAddress, new Maybe<int>())
    {
    }

    public NetworkAdapter(IVirtualNetwork attachedNetwork, Maybe<string> macAddress, Maybe<int> vlanId)
    {
        AttachedNetwork = attachedNetwork;
        MacAddress = macAddress;
        VlanId = vlanId;
    }

    public IVirtualNetwork AttachedNetwork { get; }
    public Maybe<string> MacAddress { get; }
    public Maybe<int> VlanId { get; }
}
