using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the settings of user account on the security virtual machine.
/// </summary>
public class RootAccountAccessSettings : SimplexSettings
{
    /// <summary>
    /// Controls whether root may log in over SSH.
    /// </summary>
    public RootAccountAccessSettings(bool isAccessibleViaSsh)
    {
        IsAccessibleViaSsh = isAccessibleViaSsh;
    }

    /// <summary>
    /// Gets a value that indicates is root account accessible via ssh or not.
    /// </summary> 
    public bool IsAccessibleViaSsh { get; }
}

/// <summary>
/// Describes the settings of user account on the security virtual machine.
/// </summary>
public class RootAccountPasswordSettings : SimplexSettings
{
    /// <summary>
    /// Kept out of JSON serialization, so the password is not written out.
    /// </summary>
    public RootAccountPasswordSettings(string password)
    {
        Password = password;
    }

    /// <summary>
    /// Gets a root password of the security virtual machine.
    /// </summary>
    [JsonIgnore]
    public string Password { get; }
}
