namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

/// <summary>
/// Represents a script in our application.
/// </summary>
public partial interface IScriptDeclaration
{
    /// <summary>
    /// The file name of the script.
    /// </summary>
    string ScriptFileName { get; }

    /// <summary>
    /// Opens content stream for reading.
    /// </summary>
    /// <returns>
    /// The content stream.
    /// </returns>
    Stream OpenContentStream();

    /// <summary>
    /// Gets the scripts dependencies.
    /// </summary>
    IEnumerable<IScriptDeclaration> Dependencies { get; }
}
