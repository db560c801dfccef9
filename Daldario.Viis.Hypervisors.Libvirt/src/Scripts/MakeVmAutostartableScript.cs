/*
 * Declares the deployment-session script that marks a virtual machine to start automatically,
 * taking its body from the KVM script container; it has no parsed result and no dependencies.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class MakeVmAutostartableScript : ScriptDeclarationBase,
                                             IDeploymentSessionScriptDeclaration
    {
        public MakeVmAutostartableScript() : base(
            Kvm.Scripts.KvmScriptsContainer.GetInstance()
               .GetScript_MakeVmAutostartable_Sh())
        {
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
    }
}
