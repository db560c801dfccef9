/*
 * Central settings store keyed by each setting's runtime type. A lookup tries, in order, an exact
 * key, then a complex setting containing the type, then an optional spare provider. Registration
 * replaces any entry of the same type and returns the manager for chaining. Enumeration merges the
 * store's own types with the spare provider's.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Hypervisors.SettingsManagement;

using CachedSettings = Dictionary<Type, ISettings>;

public class SettingsManager: ISettingsProvider
{
    /// <summary>
    /// Keys are concrete runtime types, so asking for a base or interface type only matches through
    /// nesting or the spare supplier.
    /// </summary>
    private readonly CachedSettings _settings;
    private readonly ISettingsProvider _noSettingsSupplier = new NoSettingsProvider();
    /// <summary>
    /// Stays null until RegisterSpareSettingsSupplier is called, and reads go through
    /// SpareSettingsSupplier.
    /// </summary>
    private ISettingsProvider? _spareSettingsSupplier;

    public SettingsManager()
    {
        _settings = new CachedSettings();
    }

    public SettingsManager(IEnumerable<ISettings> settingsProvider): this()
    {
        // Uses Add, so two settings of the same runtime type here throw ArgumentException, unlike
        // RegisterSettings, which replaces.
        settingsProvider.ForEach(setting => _settings.Add(setting.GetType(), setting));
    }

    public T GetSettings<T>() where T : class, ISettings
    {
        Type requestedSettingsType = typeof(T);

        if (_settings.ContainsKey(requestedSettingsType))
        {
            return _settings[requestedSettingsType] as T;
        }

        // If two stored complex settings both contain T, SingleOrDefault throws
        // InvalidOperationException rather than picking one.
        if (_settings.Values.SingleOrDefault(setting => setting.HasSettingsOfType<T>()) != null)
        {
            return _settings.Values.Single(setting => setting.HasSettingsOfType<T>()).ExtractSettingsOfType<T>();
        }

        // Reached only when nothing stored has T, so stored settings take priority over the spare
        // supplier.
        if (SpareSettingsSupplier.AreSettingsPresent<T>())
        {
            return SpareSettingsSupplier.GetSettings<T>();
        }

        throw new InvalidOperationException("Settings of type " + requestedSettingsType + " are not registered");
    }

    /// <summary>
    /// Checks the same three sources in the same order as GetSettings.
    /// </summary>
    public bool AreSettingsPresent<T>() where T : class, ISettings 
        => _settings.ContainsKey(typeof(T)) || _settings.Values.Any(settingsObject => settingsObject.HasSettingsOfType<T>()) || SpareSettingsSupplier.AreSettingsPresent<T>();

    public SettingsManager RegisterSpareSettingsSupplier(ISettingsProvider settingsProvider)
    {
        SpareSettingsSupplier = settingsProvider;
        return this;
    }

    public SettingsManager RegisterSettings<T>(T settings) where T : ISettings
    {
        var settingsType = settings.GetType();
        return RegisterSettingsOfType(settingsType, settings);
    }

    public SettingsManager RemoveSettings<T>() where T : ISettings => RemoveSettingsOfType(typeof(T));

    public SettingsManager RemoveSettingsOfType(Type settingsType)
    {
        if (_settings.ContainsKey(settingsType))
        {
            _settings.Remove(settingsType);
        }

        return this;
    }

    public IEnumerator<ISettings> GetEnumerator()
    {
        // Types held both here and in the spare supplier appear once after Distinct. Each type is
        // then resolved through GetSettings, so a stored entry shadows the spare one.
        return _settings
            .Select(setting => setting.Key)
            .Concat(SpareSettingsSupplier.Select(setting => setting.GetType()))
            .Distinct()
            .Select(supportedSettingType => this.InvokeGeneric(it => it.GetSettings<ISettings>(), new[] { supportedSettingType }))
            .GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private SettingsManager RegisterSettingsOfType(Type settingsType, ISettings settings)
    {
        // Removing first makes registration a replace, so re-registering a type never throws.
        RemoveSettingsOfType(settingsType);
        _settings.Add(settingsType, settings);
        return this;
    }

    private ISettingsProvider SpareSettingsSupplier
    {
        // Falls back to the empty provider so callers never need to check for null.
        get => _spareSettingsSupplier ?? _noSettingsSupplier;
        set => _spareSettingsSupplier = value;
    }
}
