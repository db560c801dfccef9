using System.Collections.Generic;
using System.Linq;

using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class GetVmStateScript : ScriptDeclarationBase, IConnectionSessionScriptDeclaration<VirtualMachineState>
    {
        public GetVmStateScript()
            : base(KvmScriptsContainer.GetInstance().GetScript_GetVmState_Sh())
        {
        }

        public VirtualMachineState ParseScriptOutput(string rawScriptOutput)
        {
            return ConvertToVirtualMachineState(rawScriptOutput);
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();

        /// <summary>
        /// The GetVmState script return different types of states:
        /// 1) Virsh states in the case of bash finishes correctly.
        ///    You may find more information about virsh states here:
        ///    http://libvirt.org/sources/virshcmdref/html/sect-domain-states.html 
        /// 2) "disabled" state in the case when the KVM host does not support virtualization.
        /// 3) "notstarted" state in the case when the device is in a pre-deployment state
        ///    and the source disk image is not mounted to it.
        /// 
        /// States from this enumeration should be converted to VirtualMachineState.
        /// </summary>
        private static VirtualMachineState ConvertToVirtualMachineState(string state)
        {
            // Matching is exact and case-sensitive on the raw output, so trailing whitespace or a
            // newline falls through to Unknown.
            switch (state)
            {
                // Crashed, blocked and dying domains are reported as powered off, not as a
                // separate fault state.
                case "shut off":
                case "inactive":
                case "crashed":
                case "blocked":
                case "dying":
                    return VirtualMachineState.PoweredOff;

                case "running":
                case "active":
                    return VirtualMachineState.PoweredOn;

                case "paused":
                case "pmsuspended":
                case "idle":
                    return VirtualMachineState.Suspended;

                // "shutdown" means the guest is still stopping, unlike "shut off", which is
                // already down.
                case "shutdown":
                    return VirtualMachineState.TurningOff;
            }

            // Any value not listed here, including "disabled", "notstarted" and empty output, maps
            // to Unknown.
            return VirtualMachineState.Unknown;
        }
    }
}
