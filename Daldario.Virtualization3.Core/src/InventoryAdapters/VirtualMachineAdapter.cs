/*
 * Adapts a hypervisor's virtual machine into a leaf of the inventory tree, with no child locations
 * or child machines. State and network adapters are Lazy and are read on first access. The SVM
 * version is read once in the constructor so that IsSvm can be set from it. Each read goes through
 * CallNoThrow with its own fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization3.Core.InventoryAdapters
{
    public class VirtualMachineAdapter : InventoryObjectBase
    {
        /// <summary>
        /// This constructor is public and is called directly by HostAdapter and by the OpenStack
        /// subclass. The id is the parent's id extended with the machine's Id.
        /// </summary>
        public VirtualMachineAdapter(IVirtualMachine virtualMachine, InfrastructureObjectId parentId,
            IComponentLogger parentLogger)
        {
            _logger = parentLogger.CreateChildLogger(GetType());
            VirtualMachine = virtualMachine;
            Id = parentId.GetIdForChildObject(VirtualMachine.Id);
            DisplayName = VirtualMachine.Name;
            State = new(() => GetVirtualMachineState_NoThrow ());
            // This read runs eagerly, unlike State and NetworkAdapters, because IsSvm on the next
            // line needs its result during construction.
            SvmVersion = GetSvmVersion_NoThrow();
            // IsSvm is true exactly when a version was obtained. Because the fallback is null, a
            // failed read also leaves IsSvm false.
            IsSvm = SvmVersion != null;
            NetworkAdapters = new(() => GetNetworkAdapters_NoThrow());
            ChildLocations = new Lazy<IInventoryObject[]>(() => Array.Empty<IInventoryObject>());
            ChildVms = new Lazy<IInventoryObject[]>(() => Array.Empty<IInventoryObject>());
        }

        public IVirtualMachine VirtualMachine { get; }

        public Lazy<VirtualMachineState> State { get; }

        public Lazy<IEnumerable<INetworkAdapter>> NetworkAdapters { get; }

        public Version? SvmVersion { get; }

        public bool IsSvm { get; }

        public override InventoryObjectType Type => InventoryObjectType.VirtualMachine;

        /// <summary>
        /// NotDefined is the fallback, so State.Value reports NotDefined when the machine's state
        /// cannot be read.
        /// </summary>
        private VirtualMachineState GetVirtualMachineState_NoThrow() => CallNoThrow(
            () => VirtualMachine.State,
            "Failed to get virtual machine state",
            VirtualMachineState.NotDefined);

        private IList<INetworkAdapter> GetNetworkAdapters_NoThrow() => CallNoThrow(
            () => VirtualMachine.NetworkAdapters.ToList(),
            "Failed to get virtual machine network adapters",
            new List<INetworkAdapter>());

        private Version? GetSvmVersion_NoThrow() => CallNoThrow(
            () => VirtualMachine.SvmVersion.ValueOrDefault,
            "Failed to get virtual machine svm version",
            null);
    }
}
