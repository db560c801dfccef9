namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Contract of <i><see cref="IScriptDeclaration"/></i> interface.
/// </summary>
[ExcludeFromCodeCoverage]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S2674:The return value of \"IO.Stream.Read\" must be used", Justification = "It's a contract")]
internal abstract class ScriptDeclarationContract : IScriptDeclaration
{
    /// <summary>
    /// <inheritdoc cref="IScriptDeclaration.ScriptFileName" path="/summary"/>
    /// </summary>
    public string ScriptFileName
    {
        // This is a contract stub, and its null values are never meant as real script data.
        get => null;
    }

    /// <summary>
    /// <inheritdoc cref="IScriptDeclaration.OpenContentStream" path="/summary"/>
    /// </summary>
    public Stream OpenContentStream() => null;

    /// <summary>
    /// <inheritdoc cref="IScriptDeclaration.Dependencies" path="/summary"/>
    /// </summary>
    public IEnumerable<IScriptDeclaration> Dependencies
    {
        // Real declarations return an empty sequence when there are no dependencies, because the
        // upload recursion enumerates this value.
        get => null;
    }
}
