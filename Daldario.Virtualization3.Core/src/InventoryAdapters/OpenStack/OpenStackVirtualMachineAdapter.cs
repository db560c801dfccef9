/*
 * Extends the virtual machine adapter with a lazily loaded map from network id to the security
 * groups attached on that network, read from the OpenStack machine.
 */
using System;
using System.Collections.Generic;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.OpenStack;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using Daldario.VIIS.Logging;
using OpenstackClient.Model;

namespace Daldario.Virtualization3.Core.InventoryAdapters.OpenStack
{
    public class OpenStackVirtualMachineAdapter : VirtualMachineAdapter
    {
        public OpenStackVirtualMachineAdapter(IVirtualMachine virtualMachine, InfrastructureObjectId parentId,
            IComponentLogger parentLogger) : base(virtualMachine, parentId, parentLogger)
        {
            NetworkIdToSecurityGroups = new(() => GetNetworkIdToSecurityGroups_NoThrow());
        }

        public Lazy<Dictionary<string, SecurityGroupDetails[]>> NetworkIdToSecurityGroups { get; }

        /// <summary>
        /// A machine that is not an OpenStackVirtualMachine yields an empty map, and so does the
        /// fallback. Callers therefore see the same empty result in both cases.
        /// </summary>
        private Dictionary<string, SecurityGroupDetails[]> GetNetworkIdToSecurityGroups_NoThrow() => CallNoThrow(
            () => VirtualMachine is not OpenStackVirtualMachine vm
                ? new Dictionary<string, SecurityGroupDetails[]>()
                : vm.NetworkIdToSecurityGroups,
            "Failed to get network id to security groups mapping", new Dictionary<string, SecurityGroupDetails[]>());
    }
}
