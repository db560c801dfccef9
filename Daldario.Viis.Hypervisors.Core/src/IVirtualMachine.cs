/*
 * Identified, named virtual machine that exposes its state, IPs, network adapters and their
 * manager. It says whether it is an SVM and gives an optional SVM version. State changes return a
 * job.
 */
using System.Collections.Generic;

using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core.Jobs;

namespace Daldario.Viis.Hypervisors.Core
{
    public interface IVirtualMachine : IIdentifiedEntity, INamedEntity
    {
        VirtualMachineState State { get; }
        IJob ChangeState(VirtualMachineRequest requestType);
        IEnumerable<string> IPs { get; }
        IEnumerable<INetworkAdapter> NetworkAdapters { get; }

        INetworkAdaptersManager NetworkAdaptersManager { get; }

        bool IsSvm { get; }

        Maybe<System.Version> SvmVersion { get; }
    }
}
