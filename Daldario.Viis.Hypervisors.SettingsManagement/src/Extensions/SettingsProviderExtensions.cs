/*
 * Convenience reads over any ISettingsProvider, plus a debug dump of all its settings.
 * GetSettingsOrDefault turns an absent type into null instead of the provider's exception, and
 * GetMaybeSettings wraps that nullable result. LogAllSettings walks the provider's enumeration,
 * serializes each setting to indented JSON, and emits one combined debug message.
 */
using System.Text.Json;
using Daldario.Viis.Hypervisors.Common;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;
using JsonSerializer = Daldario.VIIS.Serialization.JsonSerializer;

namespace Daldario.Viis.Hypervisors.SettingsManagement.Extensions;

public static class SettingsProviderExtensions
{
    /// <summary>
    /// One shared serializer. Enums are written as names, and cycles are dropped rather than
    /// failing, so settings that reference each other can still be dumped.
    /// </summary>
    private static readonly ISerializer _serializer = new JsonSerializer(new JsonSerializerOptions
    {
        WriteIndented = true,
        Converters = {new System.Text.Json.Serialization.JsonStringEnumConverter()},
        MaxDepth = 128,
        ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles
    });

    public static TSettings GetSettingsOrDefault<TSettings>(this ISettingsProvider settingsProvider) where TSettings : class, ISettings
    {
        if (!settingsProvider.AreSettingsPresent<TSettings>())
        {
            // Absence is checked first because GetSettings throws for missing types.
            return null;
        }

        return settingsProvider.GetSettings<TSettings>();
    }

    public static Maybe<TSettings> GetMaybeSettings<TSettings>(this ISettingsProvider settingsProvider) where TSettings : class, ISettings => new(settingsProvider.GetSettingsOrDefault<TSettings>());

    public static void LogAllSettings(this ISettingsProvider settingsProvider, string svmId, IComponentLogger logger)
    {
        // Skips the costly serialization whenever debug output would be discarded.
        if (!logger.DebugEnabled)
        {
            return;
        }

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"Settings list for SVM {svmId}:");
        foreach (var setting in settingsProvider)
        {
            // A setting that fails to serialize is reported as an error and skipped, and the
            // remaining settings still appear in the debug message.
            try
            {
                sb.AppendLine($"{setting.GetType().Name}:");
                sb.AppendLine(_serializer.Serialize<object>(setting));
                sb.AppendLine();
            }
            catch (Exception e)
            {
                logger.Error(e, $"Failed to log settings {setting?.GetType()} for SVM {svmId}");
            }
        }
        logger.Debug(sb.ToString());
    }
}
