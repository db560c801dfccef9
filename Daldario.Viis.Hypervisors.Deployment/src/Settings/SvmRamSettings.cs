using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the settings of RAM size.
/// </summary>
public class SvmRamSettings : SimplexSettings
{
    /// <summary>
    /// The size is in bytes and is not checked.
    /// </summary>
    public SvmRamSettings(long size)
    {
        Size = size;
    }

    /// <summary>
    /// Gets a value that indicates desired 'RAM size' in bytes.
    /// </summary> 
    public long Size { get; }
}
