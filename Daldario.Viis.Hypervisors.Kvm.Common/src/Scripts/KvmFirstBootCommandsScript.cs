namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using System.Linq;

using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The script to define commands to be executed on the VM instance first boot.
/// </summary>
public class KvmFirstBootCommandsScript : ScriptDeclarationBase
{
    /// <summary>
    /// Instantiates the <see cref="KvmFirstBootCommandsScript"/>.
    /// </summary>
    /// <param name="openContentStream">
    /// The function defining how to open the contents of the script.
    /// </param>
    public KvmFirstBootCommandsScript(Func<Stream> openContentStream)
        : base(new KvmScript("kvm_first_boot_args", openContentStream))
    {
    }

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
}
