/*
 * Deployable server seen as a hypervisor: its type, state, disks, networks, machines and available
 * physical memory. Deleting a machine returns a job.
 */
using System.Collections.Generic;

using Daldario.Viis.Hypervisors.Core.Jobs;

using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Core
{
    public interface IHypervisor : IDeployableServer
    {
        HypervisorType HypervisorType { get; }

        HypervisorState HypervisorState { get; }

        IList<IVirtualDisk> Disks { get; }

        IList<IVirtualNetwork> Networks { get; }

        /// <summary>
        /// Machines are left out of System.Text.Json serialization.
        /// </summary>
        [JsonIgnore]
        IList<IVirtualMachine> Machines { get; }

        long AvailablePhysicalMemory { get; }

        IJob DeleteVirtualMachine(IVirtualMachine virtualMachine);
    }
}
