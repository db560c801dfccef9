using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

namespace Daldario.Viis.Hypervisors.Proxmox.Scripts
{
    /// <summary>
    /// The script that prints the device path of an LVM volume given by its name (empty when the
    /// volume is not found).
    /// </summary>
    public class GetLvmDevicePathScript : ScriptDeclarationBase, IDeploymentSessionScriptDeclaration<string>
    {
        public GetLvmDevicePathScript()
            : base(KvmScriptsContainer.GetInstance().GetScript_GetLvmDevicePath_Sh())
        {
        }

        /// <inheritdoc />
        public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();

        /// <inheritdoc />
        public string ParseScriptOutput(string rawScriptOutput) => rawScriptOutput;
    }
}
