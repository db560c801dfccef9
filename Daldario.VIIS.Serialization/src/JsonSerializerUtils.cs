using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Daldario.VIIS.Serialization
{
    /// <summary>
    /// Serializes and deserializes objects in JSON format.
    /// </summary>
    public class JsonSerializerUtils
    {
        /// <summary>
        /// Shared by all callers that pass null options. Trailing commas and comments are accepted
        /// on read, null properties are dropped on write, and numbers may be read from quoted
        /// strings, so "42" and 42 both bind to an int.
        /// </summary>
        internal static readonly JsonSerializerOptions DefaultJsonSerializerOptions = new JsonSerializerOptions()
        {
            AllowTrailingCommas = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };

        /// <summary>
        /// UTF-8 is both the text encoding of the body and the charset put in its Content-Type
        /// header, so the two always agree.
        /// </summary>
        private static readonly Encoding DefaultEncoding = Encoding.UTF8;
        private static readonly MediaTypeHeaderValue DefaultContentType = new MediaTypeHeaderValue("application/json");

        /// <summary>
        /// Serializes the specified <see cref="object"/> to HTTP content in JSON format using UTF-8 encoding.
        /// </summary>
        /// <typeparam name="T">The type of the <paramref name="obj"/> being converted.</typeparam>
        /// <param name="obj">The value to convert. </param>
        /// <param name="jsonSerializerOptions">Options for serializing objects to JSON with specificall settings.</param>
        /// <exception cref="NotSupportedException"><paramref name="obj"/> contains a type that is not supported for most of cases.</exception>
        /// <exception cref="JsonException">The JSON is invalid.</exception>
        public static HttpContent SerializeToHttpContent<T>(T obj, JsonSerializerOptions jsonSerializerOptions = null)
        {
            // The whole object is serialized to a string first, then wrapped; the body is never
            // streamed. Serialization errors therefore surface here, before any content exists.
            return new StringContent(Serialize(obj, jsonSerializerOptions), DefaultEncoding, DefaultContentType.MediaType);
        }

        /// <summary>
        /// Serializes the specified value to JSON using the options parameter.
        /// </summary>
        /// <typeparam name="T">The type of the <paramref name="obj"/> being converted.</typeparam>
        /// <param name="obj">The value to convert. </param> 
        /// <param name="jsonSerializerOptions">Options for serializing objects to JSON with specificall settings.</param>
        /// <returns>An object representation of the JSON value.</returns>
        public static JsonElement SerializeToJsonElement<T>(T obj, JsonSerializerOptions jsonSerializerOptions = null)
        {
            // Returns a detached element that holds its own copy of the data, so it can outlive
            // this call without a document to dispose.
            return System.Text.Json.JsonSerializer.SerializeToElement(obj, jsonSerializerOptions ?? DefaultJsonSerializerOptions);
        }

        /// <summary>
        /// Converts the value of a specified type to JSON format.
        /// </summary>
        /// <typeparam name="T">The type of the <paramref name="obj"/> being converted.</typeparam>
        /// <param name="obj">The value to convert.</param>
        /// <param name="jsonSerializerOptions">Options for serializing objects to JSON with specificall settings.</param>
        /// <returns>A JSON string representation of the value.</returns>
        /// <exception cref="NotSupportedException"><paramref name="obj"/> contains a type that is not supported for most of cases.</exception>
        /// <exception cref="JsonException">The JSON is invalid.</exception>
        public static string Serialize<T>(T obj, JsonSerializerOptions jsonSerializerOptions = null)
        {
            // A null obj is written as the JSON literal null, not as an empty string.
            return System.Text.Json.JsonSerializer.Serialize(obj, jsonSerializerOptions ?? DefaultJsonSerializerOptions);
        }

        /// <summary>
        /// Reads HTTP content and converts JSON string to an instance of the type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="content">HTTP content that contains a JSON string value to parse. </param>
        /// <param name="jsonSerializerOptions">Options for serializing objects to JSON with specificall settings.</param>
        /// <returns>A <see cref="Task"/> object that represents an asynchronous operation
        /// that, when completed, returns <typeparamref name="T"/>.</returns> 
        /// <exception cref="ArgumentNullException"><paramref name="content" /> is <see langword="null" />.</exception>
        /// <exception cref="NotSupportedException">Cannot deserialize the object from the JSON for unknown other reason.</exception>
        /// <exception cref="AggregateException">An exception occurred when performing any operation, consult the <see cref="AggregateException.InnerException"/>.</exception>
        public static Task<T> DeserializeAsync<T>(HttpContent content, JsonSerializerOptions jsonSerializerOptions = null)
        {
            // The body charset comes from the Content-Type header; a media type that is not JSON
            // makes the read throw rather than parse. An empty body throws JsonException instead
            // of returning default.
            return content.ReadFromJsonAsync<T>(jsonSerializerOptions ?? DefaultJsonSerializerOptions);
        }

        /// <summary>
        /// Parses the text representing a single JSON value into an instance of a specified type.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="content">A JSON string to parse.</param>
        /// <param name="jsonSerializerOptions">Options for serializing objects to JSON with specificall settings.</param>
        /// <returns>A <typeparamref name="T"/> representation of the JSON value.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="content" /> is <see langword="null" />.</exception>
        /// <exception cref="NotSupportedException">Cannot deserialize the object from the JSON for unknown reason.</exception>
        /// <exception cref="JsonException">The JSON is invalid, <paramref name="content" /> is not compatible with <typeparamref name="T" />,
        /// or there is remaining data in the string beyond a single JSON value.</exception>
        public static T Deserialize<T>(string content, JsonSerializerOptions jsonSerializerOptions = null)
        {
            // Exactly one JSON value is accepted; trailing data after it throws JsonException. The
            // text "null" yields default(T) for reference types.
            return System.Text.Json.JsonSerializer.Deserialize<T>(content, jsonSerializerOptions ?? DefaultJsonSerializerOptions);
        }

        /// <summary>
        /// Gets the string value of <see cref="JsonPropertyNameAttribute"/>-decorated property.
        /// </summary>
        /// <typeparam name="T">The type containing a property with passed name and decorated with <see cref="JsonPropertyNameAttribute"/>.</typeparam>
        /// <param name="dtoObj">The object containing a property with passed name and decorated with <see cref="JsonPropertyNameAttribute"/>.</param>
        /// <param name="propertyName">The name of a public property decorated with <see cref="JsonPropertyNameAttribute"/> to get the JSON property name from.</param>
        /// <exception cref="NullReferenceException"><paramref name="dtoObj"/> is <see langword="null" />.</exception>
        /// <returns>
        /// The name of a string value of <see cref="JsonPropertyNameAttribute.Name"/> property
        /// defined in the <see cref="JsonPropertyNameAttribute"/> attribute of the property
        /// which name is passed into the<paramref name="propertyName"/> parameter,
        /// or <see langword="null" /> otherwise.
        /// </returns>
        public static string? GetJsonAttributeNameOrDefault<T>(T dtoObj, string propertyName) where T : class
        {
            // Looks up the runtime type, not T, so properties declared on a derived class are
            // found too. Only public properties match, and the name comparison is case-sensitive.
            PropertyInfo? jsonPropInfo = dtoObj.GetType().GetProperties()
                .FirstOrDefault(property => property.Name == propertyName);

            // An unknown property name is not an error; it yields null, the same result as a
            // property without the attribute.
            if (jsonPropInfo == null)
            {
                return null;
            }

            // If the property is found, its attribute is read with inherited attributes included.
            JsonPropertyNameAttribute? jsonAttribute = jsonPropInfo.GetCustomAttribute(typeof(JsonPropertyNameAttribute))
                as JsonPropertyNameAttribute;

            return jsonAttribute?.Name;
        }
    }
}
