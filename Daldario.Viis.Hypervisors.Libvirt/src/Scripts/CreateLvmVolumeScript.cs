/*
 * Declares the deployment-session script that creates an LVM volume, taking its body from the KVM
 * script container; it has no parsed result and no dependency scripts.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;

namespace Daldario.Viis.Hypervisors.Libvirt.Scripts
{
    public class CreateLvmVolumeScript : ScriptDeclarationBase,
                                         IDeploymentSessionScriptDeclaration
    {
        public CreateLvmVolumeScript() : base(Kvm.Scripts.KvmScriptsContainer.GetInstance()
                                                  .GetScript_CreateLvmVolume_Sh())
        {
        }

        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
    }
}
