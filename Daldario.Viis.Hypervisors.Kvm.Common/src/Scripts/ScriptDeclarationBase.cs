namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The base class for all scripts executed in our application.
/// </summary>
public abstract class ScriptDeclarationBase : IScriptDeclaration
{
    /// <summary>
    /// The wrapped script supplies both the file name and the contents, while subclasses only
    /// declare dependencies.
    /// </summary>
    private readonly KvmScript _kvmScript;

    /// <summary>
    /// Instantiates the <see cref="ScriptDeclarationBase"/> with the given parameter values.
    /// </summary>
    /// <param name="correspondingScript">
    /// The .sh script with no dependencies.
    /// </param>
    protected ScriptDeclarationBase(KvmScript correspondingScript) => _kvmScript = correspondingScript;

    /// <inheritdoc cref="IScriptDeclaration.ScriptFileName"/>
    public string ScriptFileName => _kvmScript.FileName;

    /// <inheritdoc cref="IScriptDeclaration.OpenContentStream"/>
    public Stream OpenContentStream() => _kvmScript.OpenContentStream();

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public abstract IEnumerable<IScriptDeclaration> Dependencies { get; }
}
