using System.Xml.Linq;
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Dto
{
    /// <summary>
    /// A set of methods to facilitate working with XML objects
    /// </summary>
    public static class XObjectExtensions
    {
        /// <summary>
        /// Deserialize the XML content into the object
        /// </summary>
        public static T Deserialize<T>(this XContainer element)
        {
            // Passing null makes the overload build a serializer for T.
            return Deserialize<T>(element, serializer: null);
        }

        /// <summary>
        /// Deserialize the XML content into the object
        /// </summary>
        public static T Deserialize<T>(this XContainer element, XmlSerializer serializer)
        {
            using (var r = element.CreateReader())
            {
                // A serializer is built for T on each call unless one is passed in.
                serializer = serializer ?? new XmlSerializer(typeof(T));

                var result = serializer.Deserialize(r);
                // Content that deserializes to a different type yields default(T) instead of an
                // exception.
                if (result is T typedResult)
                {
                    return typedResult;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Serialize the object into the XML content
        /// </summary>
        public static XElement SerializeToXElement<T>(this T obj)
        {
            // By default standard namespace declarations are left out of the produced element.
            return SerializeToXElement(obj, serializer: null, omitStandardNamespaces: true);
        }

        /// <summary>
        /// Serialize the object into the XML content
        /// </summary>
        public static XElement SerializeToXElement<T>(this T obj, XmlSerializer serializer, bool omitStandardNamespaces)
        {
            var xDocument = new XDocument();

            using (var writer = xDocument.CreateWriter())
            {
                XmlSerializerNamespaces namespaces = null;

                if (omitStandardNamespaces)
                {
                    namespaces = new XmlSerializerNamespaces();
                    // An empty prefix mapped to an empty namespace stops the xsi and xsd
                    // declarations from being written.
                    namespaces.Add("", "");
                }

                // Uses the runtime type, so an object held in an object field serializes as its
                // actual class; a null obj throws here.
                serializer = serializer ?? new XmlSerializer(obj.GetType());

                serializer.Serialize(writer, obj, namespaces);
            }

            var result = xDocument.Root;
            // Detaching the root leaves it without its document, so it can be placed inside
            // another tree.
            result?.Remove();

            return result;
        }
    }
}
