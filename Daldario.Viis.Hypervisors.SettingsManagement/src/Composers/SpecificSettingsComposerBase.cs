/*
 * Base for composers that build exactly one settings type, TSettings, from settings held by a
 * provider. CanCompose needs both a type match and the subclass's confirmation that the inferior
 * settings exist. Compose repeats only the type check, leaving presence to BuildSettingsUsing, so
 * CanCompose should be called first.
 */
namespace Daldario.Viis.Hypervisors.SettingsManagement.Composers;

public abstract class SpecificSettingsComposerBase<TSettings> : ISettingsComposer
{
    /// <summary>
    /// Holds the single type this composer can produce.
    /// </summary>
    public IEnumerable<Type> SupportedSettingTypes { get; } = new[] { typeof(TSettings) };

    public bool CanCompose(Type typeOfSettingToCompose, ISettingsProvider settingsProvider) 
        => typeOfSettingToCompose == typeof(TSettings) && InferiorSettingsArePresentIn(settingsProvider);

    public ISettings Compose(Type typeOfSettingToCompose, ISettingsProvider settingsProvider)
    {
        if (typeOfSettingToCompose != typeof(TSettings))
        {
            throw new NotSupportedException($"Composition for not supported setting of type '{typeOfSettingToCompose}' has been requested");
        }
        return BuildSettingsUsing(settingsProvider) as ISettings;
    }

    protected abstract bool InferiorSettingsArePresentIn(ISettingsProvider settingsProvider);

    protected abstract TSettings BuildSettingsUsing(ISettingsProvider settingsProvider);
}
