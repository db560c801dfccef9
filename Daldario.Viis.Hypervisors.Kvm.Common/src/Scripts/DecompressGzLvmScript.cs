namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using Extensions;


using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The script used to decompress GZ-compressed files.
/// </summary>
public class DecompressGzLvmScript : ScriptDeclarationBase, IDeploymentSessionScriptDeclaration
{
    /// <summary>
    /// Instantiates the <see cref="DecompressGzLvmScript"/>.
    /// </summary>
    public DecompressGzLvmScript()
        : base(KvmScriptsContainer.GetInstance().GetScript_DecompressGzLvm_Sh())
    {
    }

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
}
