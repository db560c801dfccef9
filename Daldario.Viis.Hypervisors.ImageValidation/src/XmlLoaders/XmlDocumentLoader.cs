using System.Xml.Linq;

namespace Daldario.Viis.Hypervisors.ImageValidation.XmlLoaders
{
    public class XmlDocumentLoader : IXmlDocumentLoader
    {
        public XDocument Load(string xmlFilePath) => XDocument.Load(xmlFilePath);
    }
}
