/*
 * A host network adapter. IsLoopback is kept so GetVirtualNetworks can leave loopback adapters out
 * of its result.
 */
using Daldario.Viis.Hypervisors.Core;

namespace Daldario.Viis.Hypervisors.Libvirt.Network
{
    public class LibvirtNetworkAdapter : LibvirtNetworkBase
    {
        public LibvirtNetworkAdapter(string name, bool isLoopback)
            : base(name, LibvirtNetworkType.NetworkAdapter)
        {
            IsLoopback = isLoopback;
        }

        public bool IsLoopback { get; }
    }
}
