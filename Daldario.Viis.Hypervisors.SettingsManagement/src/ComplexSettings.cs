/*
 * Settings that bundle other settings in a dictionary keyed by exact type, supplied by each
 * subclass. Extraction checks presence first, so a type that is absent throws
 * InvalidOperationException.
 */
namespace Daldario.Viis.Hypervisors.SettingsManagement;

public abstract class ComplexSettings : ISettings
{
    protected abstract Dictionary<Type, object> SettingsProvider { get; }

    public bool HasSettingsOfType<TSettings>() where TSettings : ISettings => SettingsProvider.ContainsKey(typeof(TSettings));

    public TSettings ExtractSettingsOfType<TSettings>() where TSettings : ISettings
    {
        if (!HasSettingsOfType<TSettings>())
        {
            throw new InvalidOperationException("Settings of requested type are not found");
        }

        return (TSettings)SettingsProvider[typeof(TSettings)];
    }
}
