namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

/// <summary>
/// Represents a comparer of script declarations.
/// </summary>
public class ScriptDeclarationsComparer : IEqualityComparer<IScriptDeclaration>
{
    /// <inheritdoc cref="System.Collections.Generic.IEqualityComparer{T}.Equals(T?,T?)"/>
    public bool Equals(IScriptDeclaration first, IScriptDeclaration second) => first.ScriptFileName.Equals(second.ScriptFileName, StringComparison.Ordinal);

    /// <inheritdoc cref="System.Collections.Generic.IEqualityComparer{T}.GetHashCode(T)"/>
    public int GetHashCode(IScriptDeclaration scriptDeclaration) => scriptDeclaration.ScriptFileName.GetHashCode();
}
