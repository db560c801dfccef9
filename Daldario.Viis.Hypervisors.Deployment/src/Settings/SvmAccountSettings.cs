/*
 * Groups the klconfig password, the root SSH access and the optional root password into one
 * complex settings item. Each part is also exposed through a dictionary keyed by its settings
 * type, so a settings provider can look the parts up by type.
 */
using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the settings of user account on the security virtual machine.
/// </summary>
public class SvmAccountSettings : ComplexSettings
{
    public SvmAccountSettings(KlConfigPasswordSettings klConfigPasswordSettings, RootAccountAccessSettings rootAccountAccessSettings, RootAccountPasswordSettings? rootAccountPasswordSettings = null)
    {
        KlConfigPassword = klConfigPasswordSettings;
        RootAccountAccess = rootAccountAccessSettings;
        RootAccountPassword = rootAccountPasswordSettings;

        // Each entry is keyed by its own settings type. When no root password was passed, the
        // RootAccountPasswordSettings entry holds null, because the null-forgiving operator only
        // silences the compiler warning.
        SettingsProvider = new Dictionary<Type, object>()
        {
            { typeof(KlConfigPasswordSettings), KlConfigPassword },
            { typeof(RootAccountAccessSettings), RootAccountAccess },
            { typeof(RootAccountPasswordSettings), RootAccountPassword!  },
        };
    }

    [JsonIgnore]
    public KlConfigPasswordSettings KlConfigPassword { get; }

    public RootAccountAccessSettings RootAccountAccess { get; }

    public bool RootAccountPasswordIsSpecified => RootAccountPassword is not null;

    [JsonIgnore]
    public RootAccountPasswordSettings? RootAccountPassword { get; }

    protected override Dictionary<Type, object> SettingsProvider { get; }
}
