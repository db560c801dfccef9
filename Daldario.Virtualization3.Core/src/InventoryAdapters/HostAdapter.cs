/*
 * Wraps a hypervisor as a host node of the inventory tree and exposes its state, disks, networks
 * and virtual machines as Lazy values. Each value queries the hypervisor only on first access and
 * keeps the result after that. Every query goes through CallNoThrow with a failure message and a
 * fallback value. The machine list becomes VirtualMachineAdapter children whose ids are derived
 * from this host's id. A host has no child locations, so it is a leaf when browsing locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization3.Core.InventoryAdapters
{
    public class HostAdapter : InventoryObjectBase
    {
        private HostAdapter(IHypervisor hypervisor, InfrastructureObjectId id, IComponentLogger parentComponentLogger)
        {
            _logger = parentComponentLogger.CreateChildLogger(GetType());
            Hypervisor = hypervisor;
            Id = id;
            DisplayName = Hypervisor.Name;
            HypervisorState = new Lazy<HypervisorState>(() => GetHypervisorState_NoThrow());
            Disks = new Lazy<IEnumerable<IVirtualDisk>>(() => GetVirtualDisks_NoThrow());
            Networks = new Lazy<IEnumerable<IVirtualNetwork>>(() => GetVirtualNetworks_NoThrow());
            ChildLocations = new Lazy<IInventoryObject[]>(() => Array.Empty<IInventoryObject>());
            // Each machine becomes a plain VirtualMachineAdapter parented under this host's Id.
            // For any machine whose conversion SelectNoThrow reports with an exception, the second
            // lambda logs a warning with that machine's id.
            ChildVms = new Lazy<IInventoryObject[]>(() => GetVirtualMachines_NoThrow()
                .SelectNoThrow(x => new VirtualMachineAdapter(x, Id, _logger), (vm, ex) => _logger
                    .Warn(ex, $"Cannot load vm {vm.Id}"))
                .ToArray());
        }

        public IHypervisor Hypervisor { get; }

        public override InventoryObjectType Type => InventoryObjectType.Host;

        public Lazy<HypervisorState> HypervisorState { get; }

        public Lazy<IEnumerable<IVirtualDisk>> Disks { get; }

        public Lazy<IEnumerable<IVirtualNetwork>> Networks { get; }

        /// <summary>
        /// This is the only way to build a host, because the constructor is private. The new id is
        /// the parent's id extended with the hypervisor's own Id.
        /// </summary>
        public static HostAdapter CreateAsChildObject(IHypervisor hypervisor, InfrastructureObjectId parentId,
            IComponentLogger logger) =>
            new HostAdapter(hypervisor, parentId.GetIdForChildObject(hypervisor.Id), logger);

        public IDeploymentToken CreateDeploymentToken() => Hypervisor.CreateDeploymentToken();

        /// <summary>
        /// The fallback for the state query is Stopped, so an unreadable host reports Stopped
        /// through HypervisorState.Value.
        /// </summary>
        private HypervisorState GetHypervisorState_NoThrow() => CallNoThrow(
            () => Hypervisor.HypervisorState,
            "Failed to get host state",
            Daldario.Viis.Hypervisors.Core.HypervisorState.Stopped);

        /// <summary>
        /// ToList enumerates inside the lambda, so an error raised during enumeration happens
        /// within CallNoThrow and not later, when a caller walks the cached Networks or Disks
        /// value.
        /// </summary>
        private IList<IVirtualNetwork> GetVirtualNetworks_NoThrow() => CallNoThrow(
            () => Hypervisor.Networks.ToList(),
            "Failed to get host virtual networks",
            new List<IVirtualNetwork>());

        private IList<IVirtualDisk> GetVirtualDisks_NoThrow() => CallNoThrow(
            () => Hypervisor.Disks.ToList(),
            "Failed to get host virtual disks",
            new List<IVirtualDisk>());

        private IList<IVirtualMachine> GetVirtualMachines_NoThrow() => CallNoThrow(
            () => Hypervisor.Machines.ToList(),
            "Failed to get host virtual machines",
            new List<IVirtualMachine>());
    }
}
