namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using Extensions;

using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The script used to unmount mounted KVM guest in the current host OS.
/// </summary>
public class UnmountScript : ScriptDeclarationBase, IRemoteMountSessionScriptDeclaration
{
    /// <summary>
    /// Instantiates the <see cref="UnmountScript"/>.
    /// </summary>
    public UnmountScript()
        : base(KvmScriptsContainer.GetInstance().GetScript_Unmount_Sh())
    {
    }

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
}
