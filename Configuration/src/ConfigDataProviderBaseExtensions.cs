/*
 * Renders a settings provider as indented JSON with enum values written as names, using one shared
 * serializer that is created when the class is first used.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Daldario.VIIS.Serialization;

namespace Configuration
{
    internal static class ConfigDataProviderBaseExtensions
    {
        internal static string ToJsonString(this IConfigDataProvider configDataProvider)
        {
            return _jsonSerializer.Serialize(configDataProvider);
        }

        private static readonly ISerializer _jsonSerializer = new Daldario.VIIS.Serialization.JsonSerializer(
            new JsonSerializerOptions
            {
                WriteIndented = true,
                Converters = { new JsonStringEnumConverter() }
            });
    }
}
