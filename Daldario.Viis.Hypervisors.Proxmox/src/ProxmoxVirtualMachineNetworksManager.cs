using System.Collections.Generic;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;

namespace Daldario.Viis.Hypervisors.Proxmox
{
    /// <summary>
    /// Manager of networks for a proxmox's virtual machine.
    /// </summary>
    public class ProxmoxVirtualMachineNetworksManager : INetworkAdaptersManager
    {
        /// <summary>
        /// Every operation of this manager is forwarded to this machine.
        /// </summary>
        private readonly ProxmoxVirtualMachine _virtualMachine;

        /// <summary>
        /// Initializes the manager for a proxmox's virtual machine.
        /// </summary>
        /// <param name="virtualMachine">The proxmox's virtual machine.</param>
        public ProxmoxVirtualMachineNetworksManager(ProxmoxVirtualMachine virtualMachine)
        {
            _virtualMachine = virtualMachine;
        }

        /// <inheritdoc />
        public IJob SetAdapters(IEnumerable<INetworkAdapter> networkAdapters)
        {
            // Adapters are added one after another; a failure stops the rest, and those already
            // added stay attached.
            return TaskJob.StartNew(
                name: "Add networks to Proxmox virtual machine",
                (progressToken, cancellationToken) => networkAdapters.ForEach(networkAdapter => _virtualMachine.AddNetwork(networkAdapter)));
        }

        /// <inheritdoc />
        public IJob ClearAdapters()
        {
            // All adapters are removed in one API call.
            return TaskJob.StartNew(
                name: "Remove networks of Proxmox virtual machine",
                (progressToken, cancellationToken) => _virtualMachine.ClearNetworkAdapters());
        }
    }
}
