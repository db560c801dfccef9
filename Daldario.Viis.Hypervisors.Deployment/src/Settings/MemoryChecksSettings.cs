using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the settings for disabling certain RAM checks.
/// </summary>
public class MemoryChecksSettings : SimplexSettings
{
    /// <summary>
    /// True turns the RAM checks off.
    /// </summary>
    public MemoryChecksSettings(bool disableMemoryChecks)
    {
        DisableMemoryChecks = disableMemoryChecks;
    }

    /// <summary>
    /// Gets a value that indicates whether to disable certain RAM checks.
    /// </summary> 
    public bool DisableMemoryChecks { get; }
}
