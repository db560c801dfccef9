/*
 * Declares the script that undefines a libvirt domain, usable in connection and deployment
 * sessions; it has no parsed result and no dependencies.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class UndefineDomainScript : ScriptDeclarationBase,
                                        IConnectionSessionScriptDeclaration, IDeploymentSessionScriptDeclaration
    {
        public UndefineDomainScript() : base(
            Kvm.Scripts.KvmScriptsContainer.GetInstance()
               .GetScript_UndefineDomain_Sh())
        {
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
    }
}
