/*
 * A libvirt named network whose name also serves as its Id. It adds only the NamedNetwork type to
 * the base.
 */
using Daldario.Viis.Hypervisors.Core;

namespace Daldario.Viis.Hypervisors.Libvirt.Network
{
    /// <summary>
    /// https://libvirt.org/formatnetwork.html
    /// </summary>
    public class LibvirtNamedNetwork : LibvirtNetworkBase
    {
        public LibvirtNamedNetwork(string name) : base(name, LibvirtNetworkType.NamedNetwork)
        {
        }
    }
}
