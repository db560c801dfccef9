namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;


using Extensions;

using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The script used to mount RAW SVM disk image in the current host OS.
/// </summary>
public class MountRawSvmImageScript : ScriptDeclarationBase, IRemoteMountSessionScriptDeclaration
{
    /// <summary>
    /// Instantiates the <see cref="MountRawSvmImageScript"/>.
    /// </summary>
    public MountRawSvmImageScript()
        : base(KvmScriptsContainer.GetInstance().GetScript_MountRawSvmImage_Sh())
    {
    }

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
}
