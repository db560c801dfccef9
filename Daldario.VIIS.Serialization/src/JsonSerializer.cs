using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Daldario.VIIS.Serialization
{
    /// <summary>
    /// Serializes and deserializes objects in JSON format.
    /// </summary>
    public class JsonSerializer : ISerializer
    {
        /// <summary>
        /// Never null after construction: the constructor falls back to the shared default options,
        /// so every call below passes a real options object.
        /// </summary>
        private readonly JsonSerializerOptions _jsonSerializerOptions = null;

        /// <summary>
        /// Constructs <see cref="JsonSerializer"/> with the passed options or with default options.
        /// </summary>
        /// <param name="jsonSerializerOptions">Options for serializing objects to JSON with specificall settings.</param>
        public JsonSerializer(JsonSerializerOptions jsonSerializerOptions = null)
        {
            // The default options instance is shared by every serializer built without options, so
            // it must not be changed by callers; once used, System.Text.Json makes it read-only
            // anyway.
            _jsonSerializerOptions = jsonSerializerOptions ?? JsonSerializerUtils.DefaultJsonSerializerOptions;
        }

        /// <inheritdoc/>
        public HttpContent SerializeToHttpContent<T>(T obj)
        {
            return JsonSerializerUtils.SerializeToHttpContent<T>(obj, _jsonSerializerOptions);
        }

        /// <inheritdoc/>
        public string Serialize<T>(T obj)
        {
            return JsonSerializerUtils.Serialize<T>(obj, _jsonSerializerOptions);
        }

        /// <inheritdoc/>
        public Task<T> DeserializeAsync<T>(HttpContent content)
        {
            return JsonSerializerUtils.DeserializeAsync<T>(content, _jsonSerializerOptions);
        }

        /// <inheritdoc/>
        public T Deserialize<T>(string content)
        {
            return JsonSerializerUtils.Deserialize<T>(content, _jsonSerializerOptions);
        }
    }
}
