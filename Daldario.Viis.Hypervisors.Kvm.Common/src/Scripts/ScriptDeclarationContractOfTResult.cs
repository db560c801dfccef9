namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Contract of <i><see cref="IScriptDeclaration"/></i> interface.
/// </summary>
/// <typeparam name="TResult">
/// <inheritdoc cref="IScriptDeclaration{TResult}" path="/typeparam[@name='TResult']"/>
/// </typeparam>
[ExcludeFromCodeCoverage]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S2674:The return value of \"IO.Stream.Read\" must be used", Justification = "It's a contract")]
internal abstract class ScriptDeclarationContract<TResult> : IScriptDeclaration<TResult>
{
    /// <summary>
    /// <inheritdoc cref="IScriptDeclaration.ScriptFileName" path="/summary"/>
    /// </summary>
    public abstract string ScriptFileName { get; }

    /// <summary>
    /// <inheritdoc cref="IScriptDeclaration.OpenContentStream" path="/summary"/>
    /// </summary>
    public abstract Stream OpenContentStream();

    /// <summary>
    /// <inheritdoc cref="IScriptDeclaration{TResult}.ParseScriptOutput(string)" path="/summary"/>
    /// </summary>
    public TResult ParseScriptOutput(string rawScriptOutput) => default;

    /// <summary>
    /// <inheritdoc cref="IScriptDeclaration.Dependencies" path="/summary"/>
    /// </summary>
    public abstract IEnumerable<IScriptDeclaration> Dependencies { get; }
}
