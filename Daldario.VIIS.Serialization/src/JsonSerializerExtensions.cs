using System.Text.Json;

namespace Daldario.VIIS.Serialization
{
    /// <summary>
    /// The JsonSerializerUtils conversions called on the value itself, with the same default options.
    /// </summary>
    public static class JsonSerializerExtensions
    {
        public static JsonElement SerializeToJsonElement<T>(this T obj, JsonSerializerOptions jsonSerializerOptions = null) =>
            JsonSerializerUtils.SerializeToJsonElement(obj, jsonSerializerOptions);

        public static T Deserialize<T>(this string content, JsonSerializerOptions jsonSerializerOptions = null) =>
            JsonSerializerUtils.Deserialize<T>(content, jsonSerializerOptions);
    }
}
