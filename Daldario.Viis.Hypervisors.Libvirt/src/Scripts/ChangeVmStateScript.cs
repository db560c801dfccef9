/*
 * Declares the connection-session script that changes a machine's state, taking its body from the
 * KVM script container. ParseScriptOutput returns the raw output unchanged, and the script
 * declares no dependency scripts, exposed as a read-only empty collection.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class ChangeVmStateScript : ScriptDeclarationBase, IConnectionSessionScriptDeclaration<string>
    {
        public ChangeVmStateScript() : base(Kvm.Scripts.KvmScriptsContainer.GetInstance()
                                               .GetScript_ChangeVmState_Sh())
        {
        }

        public string ParseScriptOutput(string rawScriptOutput)
        {
            return rawScriptOutput;
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>().ToReadOnlyCollection();
    }
}
