using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace Daldario.VIIS.Serialization
{
    /// <summary>
    /// Serializes and deserializes XML objects in compatible with <c>application/xml</c> ContentType apropriate value.
    /// </summary>
    public static class XmlSerializerUtils
    {
        /// <summary>
        /// Default content-type.
        /// </summary>
        private static readonly MediaTypeHeaderValue DefaultContentType = new MediaTypeHeaderValue("application/xml");
        /// <summary>
        /// An empty namespace set stops the writer from emitting the standard xsi and xsd
        /// declarations on the root element.
        /// </summary>
        private static readonly XmlSerializerNamespaces EmptyNamespaces = new XmlSerializerNamespaces();
        /// <summary>
        /// Whitespace and comment nodes are skipped, and DTDs are ignored instead of rejected, so
        /// documents carrying a DOCTYPE still parse.
        /// </summary>
        private static readonly XmlReaderSettings DefaultXmlReaderSettings = new XmlReaderSettings()
        {
            IgnoreComments = true,
            IgnoreWhitespace = true,
            DtdProcessing = DtdProcessing.Ignore
        };
        /// <summary>
        /// CloseOutput is false so disposing the XmlWriter leaves the underlying writer open;
        /// Encoding here chooses the encoding named in the XML declaration.
        /// </summary>
        private static readonly XmlWriterSettings DefaultXmlWriterSettings = new XmlWriterSettings()
        {
            Indent = true,
            CloseOutput = false,
            Encoding = Encoding.UTF8,
            OmitXmlDeclaration = false
        };

        /// <summary>
        /// Extension method that converts HTTP content in XML format to <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The target type to convert to.</typeparam>
        /// <param name="content">The HTTP message content.</param>
        /// <returns>The <typeparamref name="T"/> instance created from content.</returns>
        /// <exception cref="ArgumentNullException">content is <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException">An error occurred during deserialization. See the inner exception for details.</exception>
        public static T XmlToObject<T>(this HttpContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            // Blocks the calling thread until the body is read; in a context with a
            // single-threaded synchronization context this can deadlock.
            return DeserializeAsync<T>(content).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Serializes the specified <see cref="object"/> and writes the XML document
        /// to a <see cref="string"/>, based on the settings specified by a <see cref="XmlWriterSettings.Encoding">XML Encoding</see>,
        /// which is <see cref="DefaultXmlWriterSettings">UTF-8</see> by default.
        /// </summary>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        /// <param name="value">The value to convert.</param>
        /// <param name="xmlWriterSettings">Settings for the XML output.</param>
        /// <param name="contentType">The value for <see cref="MediaTypeHeaderValue.MediaType"/> within <see cref="MediaTypeHeaderValue">Content-Type header value.</see>/></param>
        /// <returns>The resulting <see cref="StringContent"/> object initialized from serialized <paramref name="value"/> in XML format.</returns>
        /// <exception cref="InvalidOperationException">An error occurred during serialization. See the inner exception for details.</exception>
        /// <exception cref="XmlException">The XML data construction is not possible (for example invalid XML characters in element names, Attribute name and value cannot contain invalid XML characters).</exception>
        public static HttpContent SerializeToHttpContent<T>(T value, XmlWriterSettings xmlWriterSettings = null, MediaTypeHeaderValue contentType = null)
        {
            // Serializes as T, the static type, so a derived instance passed as its base type
            // fails unless that type is declared to the serializer.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            if (xmlWriterSettings == null)
            {
                xmlWriterSettings = DefaultXmlWriterSettings;
            }
            if (contentType == null)
            {
                contentType = DefaultContentType;
            }

            // A plain StringWriter reports UTF-16, which would put encoding="utf-16" in the
            // declaration; this writer reports the chosen encoding so the declaration matches the
            // body charset.
            using (var stringWriter = new StringWriterWithEncoding(xmlWriterSettings.Encoding))
            {
                using (var xw = XmlWriter.Create(stringWriter, xmlWriterSettings))
                {
                    // The XML is flushed into the string only when the writer is flushed; the
                    // content is taken before the XmlWriter is disposed, so an open end tag is
                    // written only through Serialize's own completion of the document.
                    serializer.Serialize(xw, value, EmptyNamespaces);
                    
                    // The same encoding is used for the declaration, the body bytes and the
                    // charset in the Content-Type header.
                    return new StringContent(stringWriter.ToString(), xmlWriterSettings.Encoding, contentType.MediaType);
                }
            }

        }

        /// <summary>
        /// Converts the value of a specified <see cref="object"/> to XML format.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="xmlWriterSettings">Settings for the XML output.</param>
        /// <returns>A XML string representation of the value.</returns>
        /// <exception cref="InvalidOperationException">An error occurred during serialization. See the inner exception for details.</exception>
        /// <exception cref="XmlException">The XML data construction is not possible (for example invalid XML characters in element names, Attribute name and value cannot contain invalid XML characters).</exception>
        public static string Serialize(object value, XmlWriterSettings xmlWriterSettings = null)
        {
            // A null value throws NullReferenceException here because its type is read first.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(value.GetType());
            // StringWriter reports UTF-16, so the declaration says utf-16 whatever encoding the
            // settings name.
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(stringWriter, xmlWriterSettings ?? DefaultXmlWriterSettings))
                {
                    serializer.Serialize(xw, value, EmptyNamespaces);
                    return stringWriter.ToString();
                }
            }           
        }

        /// <summary>
        /// Parses the text representing a single XML value into an instance of a specified type.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="content">A XML string to parse.</param>
        /// <param name="xmlReaderSettings">Settings for XML parser.</param>
        /// <returns>A <typeparamref name="T"/> representation of the XML value.</returns>
        /// <exception cref="InvalidOperationException">An error occurred during deserialization. See the inner exception for details.</exception>
        public static T Deserialize<T>(string content, XmlReaderSettings xmlReaderSettings = null)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

            // A null content throws ArgumentNullException from the StringReader.
            using (StringReader stringReader = new StringReader(content))
            {
                using (XmlReader xr = XmlReader.Create(stringReader, xmlReaderSettings ?? DefaultXmlReaderSettings))
                {
                    return (T)serializer.Deserialize(xr);
                }
            }
        }

        /// <summary>
        /// Asynchronously reads the stream of an HttpContent object and deserializes the XML document it contains,
        /// using the encoding taken from the charset of the <see cref="HttpContentHeaders.ContentType">Content-Type</see> header.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="content">The HTTP message content.</param>
        /// <param name="xmlReaderSettings">Settings for XML parser.</param>
        /// <returns>A <see cref="Task"/> that will yield an instance of <typeparamref name="T"/> when completed.</returns>
        /// <exception cref="InvalidOperationException">An error occurred during deserialization. See the inner exception for details.</exception>
        /// <exception cref="ObjectDisposedException">The associated <paramref name="content" /> has been disposed.</exception>
        /// <exception cref="AggregateException">An exception occurred when performing any operation, consult the <see cref="AggregateException.InnerException"/>.</exception>
        public static async Task<T> DeserializeAsync<T>(HttpContent content, XmlReaderSettings xmlReaderSettings = null)
        {
            // The serializer is built before anything is read, so a type that cannot be mapped to
            // XML throws before the body is touched.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            // The encoding is decided from headers alone; a byte-order mark in the body still
            // takes precedence because the StreamReader detects it.
            Encoding encoding = GetEncodingOrDefault(content);
            using (var inputStream = await content.ReadAsStreamAsync())
            {
                using (StreamReader textReader = new StreamReader(inputStream, encoding))
                {
                    using (XmlReader xr = XmlReader.Create(textReader, xmlReaderSettings ?? DefaultXmlReaderSettings))
                    {
                        // Deserialization itself is synchronous; only obtaining the stream is
                        // awaited.
                        return (T)serializer.Deserialize(xr);                        
                    }
                }
            }          
        }

        /// <summary>
        /// Gets the string value of an <see cref="XmlAttributeAttribute"/>-decorated property.
        /// </summary>
        /// <typeparam name="T">The type containing a property with passed name and decorated with <see cref="XmlAttributeAttribute"/>.</typeparam>
        /// <param name="dtoObj">The object containing a property with passed name and decorated with <see cref="XmlAttributeAttribute"/>.</param>
        /// <param name="propertyName">The name of a public property decorated with <see cref="XmlAttributeAttribute"/> to get the XML attribute name from.</param>
        /// <exception cref="NullReferenceException"><paramref name="dtoObj"/> is <see langword="null" />.</exception>
        /// <returns>
        /// The name of a string value of <see cref="XmlAttributeAttribute.AttributeName"/> property
        /// defined in the <see cref="XmlAttributeAttribute"/> attribute of the property
        /// which name is passed into the<paramref name="propertyName"/> parameter,
        /// or <see langword="null" /> otherwise.
        /// </returns>
        public static string GetXmlAttributeNameOrDefault<T>(T dtoObj, string propertyName) where T : class
        {
            // Uses the runtime type and a case-sensitive match on public property names; an
            // unknown name returns null.
            PropertyInfo xmlPropInfo = dtoObj.GetType().GetProperties()
                .FirstOrDefault(property => property.Name == propertyName);

            if (xmlPropInfo == null)
            {
                return null;
            }

            XmlAttributeAttribute xmlAttribute = xmlPropInfo.GetCustomAttribute(typeof(XmlAttributeAttribute))
                 as XmlAttributeAttribute;

            // An attribute declared without a name has an empty AttributeName, which is returned
            // as is rather than null.
            return xmlAttribute?.AttributeName;
        }

        /// <summary>
        /// Gets an <see cref="Encoding">encoding</see> from <see cref="HttpContent"/>
        /// or, in case of any exceptions, returns an <see cref="Encoding.UTF8">UTF-8</see>.
        /// Returns an <see cref="Encoding.UTF8">UTF-8</see> if no charset in <see cref="HttpContentHeaders.ContentType"/> is defined.
        /// </summary>
        /// <param name="content">The HTTP content to get encoding from.</param>
        /// <returns>The <see cref="Encoding">encoding</see> field extracted from <see cref="HttpContent"/>.</returns>
        private static Encoding GetEncodingOrDefault(HttpContent content)
        {
            // Any failure in reading the header or resolving the name falls back to UTF-8 rather
            // than failing the read.
            try
            {
                // The charset parameter of the Content-Type header names the text encoding.
                string encodingString = content.Headers?.ContentType?.CharSet?.Trim('"');
                if (!string.IsNullOrWhiteSpace(encodingString))
                {
                    // Throws for a name not known to the runtime; the catch below turns that into
                    // UTF-8.
                    return Encoding.GetEncoding(encodingString);
                }
            }
            catch { }

            return Encoding.UTF8;
        }
    }

    /// <summary>
    /// Lets a StringWriter report a chosen encoding so an XmlWriter over it writes that encoding
    /// into the declaration. The text is still held as a string.
    /// </summary>
    internal sealed class StringWriterWithEncoding : StringWriter
    {
        private readonly Encoding encoding;

        public StringWriterWithEncoding(Encoding encoding)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return this.encoding; }
        }
    }
}
