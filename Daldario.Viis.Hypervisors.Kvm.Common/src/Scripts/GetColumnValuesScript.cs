namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions;

using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// Represents a script allowing to get values of some concrete column.
/// </summary>
public class GetColumnValuesScript : ScriptDeclarationBase
{
    /// <summary>
    /// Instantiates the <see cref="GetColumnValuesScript"/>.
    /// </summary>
    public GetColumnValuesScript()
        : base(KvmScriptsContainer.GetInstance().GetScript_GetColumnValues_Awk())
    {
    }

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>().ToReadOnlyCollection();
}
