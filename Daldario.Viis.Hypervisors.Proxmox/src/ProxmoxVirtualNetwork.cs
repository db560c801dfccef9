using System;
using Daldario.Viis.Hypervisors.Core;

namespace Daldario.Viis.Hypervisors.Proxmox
{
    /// <summary>
    /// The Proxmox's virtual network.
    /// </summary>
    public class ProxmoxVirtualNetwork : IVirtualNetwork
    {
        /// <summary>
        /// Initializes the virtual network.
        /// </summary>
        /// <param name="name">The virtual network's name.</param>
        public ProxmoxVirtualNetwork(string name)
        {
            // The name serves as both Id and Name, so two networks with the same name cannot be
            // told apart.
            Id = name;
            Name = name;
        }

        /// <inheritdoc />
        public string Id { get; }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public bool Equals(IVirtualNetwork? other) =>  other is ProxmoxVirtualNetwork otherProxmoxVirtualNetwork && otherProxmoxVirtualNetwork.Name.Equals(Name);
    }
}
