using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// The language of the Security Center connector on the security virtual machine.
/// </summary>
public class ConnectorLanguageSettings : SimplexSettings
{
    public ConnectorLanguageSettings(CultureInfo language)
    {
        Language = language;
    }

    [JsonIgnore]
    public CultureInfo Language { get; }
}
