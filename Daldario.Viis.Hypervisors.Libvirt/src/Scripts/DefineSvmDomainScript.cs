/*
 * Declares the script that defines the SVM domain, taking its body from the KVM script container.
 * It is usable in both connection and deployment sessions, has no parsed result, and lists no
 * dependencies, exposed as a read-only empty collection.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class DefineSvmDomainScript : ScriptDeclarationBase,
                                         IConnectionSessionScriptDeclaration, IDeploymentSessionScriptDeclaration
    {
        public DefineSvmDomainScript() : base(KvmScriptsContainer.GetInstance().GetScript_DefineSvmDomain_Sh())
        {
        }

        public override IEnumerable<IScriptDeclaration> Dependencies =>
            Enumerable.Empty<IScriptDeclaration>().ToReadOnlyCollection();
    }
}
