using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml;

namespace Daldario.VIIS.Serialization
{
    /// <summary>
    /// Serializes and deserializes XML objects in compatible with {ANY}\application/xml ContentType apropriate value.
    /// </summary>
    public class XmlSerializer : ISerializer
    {
        /// <summary>
        /// Stays null when built through the constructor without a content type; the helpers then
        /// use application/xml.
        /// </summary>
        private readonly MediaTypeHeaderValue _contentType;
        private readonly XmlReaderSettings _xmlReaderSettings;
        private readonly XmlWriterSettings _xmlWriterSettings;

        /// <summary>
        /// Constructs new <see cref="XmlSerializer"/>.
        /// </summary>
        /// <param name="contentTypeString">The value of content type for HTTP message representation.</param>
        /// <param name="xmlReaderSettings">Settings for XML parser.</param>
        /// <param name="xmlWriterSettings">Settings for writing the XML output.</param>
        public XmlSerializer(string contentTypeString, XmlReaderSettings xmlReaderSettings = null, XmlWriterSettings xmlWriterSettings = null)
        {
            // Throws FormatException for a malformed media type, so a bad value fails at
            // construction rather than on first use.
            _contentType = new MediaTypeHeaderValue(contentTypeString);
            _xmlReaderSettings = xmlReaderSettings;
            _xmlWriterSettings = xmlWriterSettings;
        }

        /// <summary>
        /// Constructs <see cref="XmlSerializer"/> with defaults ContentType for HTTP message representation.
        /// </summary>
        /// <param name="xmlReaderSettings">Settings for XML parser.</param>
        /// <param name="xmlWriterSettings">Settings for writing the XML output.</param>
        public XmlSerializer(XmlReaderSettings xmlReaderSettings = null, XmlWriterSettings xmlWriterSettings = null)
        {
            // Null settings are kept as null; the helpers substitute their own defaults on each
            // call.
            _xmlReaderSettings = xmlReaderSettings;
            _xmlWriterSettings = xmlWriterSettings;
        }

        /// <inheritdoc/>
        public HttpContent SerializeToHttpContent<T>(T obj)
        {
            return XmlSerializerUtils.SerializeToHttpContent(obj, _xmlWriterSettings, _contentType);
        }

        /// <inheritdoc/>
        public string Serialize<T>(T obj)
        {
            // The value's runtime type is serialized, not T, so a derived object keeps its own
            // elements.
            return XmlSerializerUtils.Serialize(obj, _xmlWriterSettings);
        }

        /// <inheritdoc/>
        public T Deserialize<T>(string content)
        {
            return XmlSerializerUtils.Deserialize<T>(content, _xmlReaderSettings);
        }

        /// <inheritdoc/>
        public Task<T> DeserializeAsync<T>(HttpContent content)
        {
            return XmlSerializerUtils.DeserializeAsync<T>(content, _xmlReaderSettings);
        }

        /// <summary>
        /// Converts the value of a specified <see cref="object"/> to XML format.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>If <paramref name="value"/> is not <see langword="null"/> - a XML string representation of the value, otherwise <see langword="null"/>.</returns>
        /// <exception cref="InvalidOperationException">An error occurred during serialization. See the inner exception for details.</exception>
        public string SerializeNullExceptionSupressed(object value)
        {
            // A null value yields null instead of the exception the helper would raise on null.
            if (value == null)
            {
                return null;
            }
            // Always uses the default writer settings, ignoring those given to this instance.
            return XmlSerializerUtils.Serialize(value);
        }

        /// <summary>
        /// Converts the value of a specified string in XML format to an object of <see cref="Type"/>.
        /// </summary>
        /// <param name="xmlString">The string XML representation to convert.</param>
        /// <param name="type">The type of the <paramref name="xmlString"/> object to convert.</param>
        /// <returns>The object value of the string XML representation after conversion.</returns>
        /// <exception cref="InvalidOperationException">An error occurred during deserialization. See the inner exception for details.</exception>
        public object DeserializeNullExceptionSupressed(string xmlString, System.Type type)
        {
            // A null string yields null instead of throwing; an empty string still throws on
            // parse.
            if (xmlString == null)
            {
                return null;
            }
            // Reads without the configured reader settings, so comments and whitespace are handled
            // by XmlSerializer defaults, unlike Deserialize.
            using (var sr = new System.IO.StringReader(xmlString))
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(type);
                return serializer.Deserialize(sr);
            }
        }
    }
}
