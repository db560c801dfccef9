using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.ImageValidation.XmlLoaders
{
    /// <summary>
    /// Loads an XML document from a path; parse and IO errors propagate to the caller.
    /// </summary>
    public interface IXmlDocumentLoader
    {
        /// <summary>
        /// Returns loaded XML document
        /// Throws a <see cref="System.IO.FileNotFoundException"/>,
        /// <see cref="System.IO.IOException"/> and
        /// <see cref="System.Xml.XmlException"/>
        /// on an invalid input
        /// </summary>
        XDocument Load(string xmlFilePath);
    }
}
