/*
 * Presents an OpenStack network as a hypervisor-neutral virtual network, copying its id, name and
 * port security flag at construction.
 */
using Daldario.Viis.Hypervisors.Core;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack
{
    public class OpenStackVirtualNetwork : IVirtualNetwork
    {
        public OpenStackVirtualNetwork(Network network)
        {
            Id = network.Id;
            Name = network.Name;
            PortSecurityEnabled = network.PortSecurityEnabled;
        }

        public string Id { get; }

        public string Name { get; }
        public bool? PortSecurityEnabled { get; }

        /// <summary>
        /// Equality compares names only, so a null other counts as equal only when this network's
        /// name is also null.
        /// </summary>
        public bool Equals(IVirtualNetwork? other)
        {
            return Name == other?.Name;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
