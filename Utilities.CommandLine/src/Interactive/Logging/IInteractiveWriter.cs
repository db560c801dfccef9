namespace Utilities.CommandLine.Interactive.Logging;

/// <summary>
/// Defines method signatures for interactive logging.
/// </summary>
public interface IInteractiveWriter
{
    /// <summary>
    /// Shows a message to the user.
    /// </summary>
    void Write ( string text );
}
