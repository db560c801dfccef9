/*
 * Adapter attached to a virtual network, with a MAC address that may be absent.
 */
using Daldario.Viis.Hypervisors.Common;

namespace Daldario.Viis.Hypervisors.Core
{
    public interface INetworkAdapter
    {
        IVirtualNetwork AttachedNetwork { get; }

        Maybe<string> MacAddress { get; }
    }
}
