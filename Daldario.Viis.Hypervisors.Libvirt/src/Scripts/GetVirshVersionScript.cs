/*
 * Declares the connection-session script that reports the virsh version; it has no parsed result
 * and no dependency scripts.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class GetVirshVersionScript : ScriptDeclarationBase,
                                         IConnectionSessionScriptDeclaration
    {
        public GetVirshVersionScript() : base(KvmScriptsContainer.GetInstance().GetScript_GetVirshVersion_Sh())
        {
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
    }
}
