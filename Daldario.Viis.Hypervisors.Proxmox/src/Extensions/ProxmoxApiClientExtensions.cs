/*
 * Builds core-level views over the raw API client. Networks are filtered to those reported active
 * and of type bridge, then mapped by name to ProxmoxVirtualNetwork. VM status entries are mapped
 * to ProxmoxVirtualMachine objects that share the client and logger. The client call happens when
 * each method is called, but the filtering and mapping are deferred and create new wrapper objects
 * each time the result is enumerated.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox.Extensions
{
    /// <summary>
    ///     Helper class for useful Proxmox ApiClient extensions.
    /// </summary>
    public static class ProxmoxApiClientExtensions
    {
        /// <summary>
        ///     Returns all active virtual networks.
        /// </summary>
        public static IEnumerable<IVirtualNetwork> GetActiveVirtualNetworks(this IProxmoxApiClient proxmoxClient)
        {
            // Active is nullable, and a missing value compares as null == 1, which is false, so
            // such networks are dropped.
            return proxmoxClient
                .GetVirtualNetworks()
                .Where(networkModel => networkModel.Active == 1)
                .Where(networkModel => networkModel.NetworkType == "bridge")
                .Select(activeNetworkModel => new ProxmoxVirtualNetwork(activeNetworkModel.Name));
        }

        /// <summary>
        ///     Returns all virtual machines.
        /// </summary>
        public static IEnumerable<IVirtualMachine> GetVirtualMachines(
            this IProxmoxApiClient proxmoxClient,
            IComponentLogger parentComponentLogger
        )
        {
            // The numeric id becomes a string because ProxmoxVirtualMachine takes ids as text, the
            // same form CreateVirtualMachine returns.
            return proxmoxClient.GetVirtualMachineStatusCollection().Select(
                virtualMachineStatus => new ProxmoxVirtualMachine(
                    virtualMachineStatus.Id.ToString(),
                    virtualMachineStatus.Name,
                    proxmoxClient,
                    parentComponentLogger
                )
            );
        }
    }
}
