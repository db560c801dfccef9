using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// The name of the security virtual machine.
/// </summary>
public class SvmNameSettings : SimplexSettings
{
    public SvmNameSettings(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
