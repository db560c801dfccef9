using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// The password to give the configuration (klconfig) account of the security virtual machine.
/// </summary>
public class KlConfigPasswordSettings : SimplexSettings
{
    public KlConfigPasswordSettings(string password)
    {
        Password = password;
    }

    [JsonIgnore]
    public string Password { get; }
}
