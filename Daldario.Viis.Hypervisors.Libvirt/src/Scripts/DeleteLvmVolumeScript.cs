/*
 * Declares the deployment-session script that deletes an LVM volume, taking its body from the KVM
 * script container; it has no parsed result and no dependency scripts.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class DeleteLvmVolumeScript : ScriptDeclarationBase,
                                         IDeploymentSessionScriptDeclaration
    {
        public DeleteLvmVolumeScript() : base(KvmScriptsContainer.GetInstance().GetScript_DeleteLvmVolume_Sh())
        {
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
    }
}
