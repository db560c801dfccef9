namespace Daldario.Viis.Hypervisors.Deployment.SvmStartupCommands;

/// <summary>
/// Generates the startup command prefixes.
/// </summary>
/// <remarks>
/// Delivers the unique command prefixes that must be used in one startup command.
/// </remarks>
public class SvmStartupCommandPrefixesGenerator
{
    private const string StartupCommandFormat = "KL_CMD{0}";
    /// <summary>
    /// Numbering starts at 1 and is kept per instance, so a fresh generator per startup command
    /// yields KL_CMD1, KL_CMD2 and so on.
    /// </summary>
    private int _nextCommandIndex = 1;

    /// <summary>
    /// Returns the unique prefix that uses for 'svm startup command'.
    /// </summary>
    /// <returns>
    /// The 'prefix' used for 'svm startup command'. For example: KL_CMD1.
    /// </returns>
    public string GenerateNextCommandPrefix()
    {
        return string.Format(StartupCommandFormat, _nextCommandIndex++);
    }
}
