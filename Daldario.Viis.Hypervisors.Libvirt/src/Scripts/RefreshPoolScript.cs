/*
 * Declares the deployment-session script that refreshes a storage pool; it has no parsed result
 * and no dependency scripts.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class RefreshPoolScript : ScriptDeclarationBase,
                                     IDeploymentSessionScriptDeclaration
    {
        public RefreshPoolScript() : base(
            Kvm.Scripts.KvmScriptsContainer.GetInstance().GetScript_RefreshPool_Sh())
        {
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
    }
}
