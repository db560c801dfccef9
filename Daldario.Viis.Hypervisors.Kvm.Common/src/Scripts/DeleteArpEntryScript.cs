namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;


using Extensions;

using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The script used to delete an ARP entry on KVM Cluster.
/// </summary>
public class DeleteArpEntryScript : ScriptDeclarationBase, IConnectionSessionScriptDeclaration
{
    /// <summary>
    /// Instantiates the <see cref="DeleteArpEntryScript"/>.
    /// </summary>
    public DeleteArpEntryScript()
        : base(KvmScriptsContainer.GetInstance().GetScript_DeleteArpEntry_Sh())
    {
    }

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
}
