using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Daldario.Viis.Hypervisors.ImageValidation.PublisherVendorInfo;
using Daldario.Viis.Hypervisors.ImageValidation.XmlLoaders;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.ImageValidation.XmlParsers
{
    /// <summary>
    /// Creates the parser of an SVM image description file:
    /// <code>
    /// &lt;SvmImageDescription version="6.2.0.1" imageSize="bytes"&gt;
    ///   &lt;VendorInfo language="en" vendorName="" publisher="" productName="" description=""/&gt;
    ///   &lt;ImageFile type="Zip|Ova|Qcow2|..." path="relative to the description file" hash="sha-256 hex"/&gt;
    /// &lt;/SvmImageDescription&gt;
    /// </code>
    /// </summary>
    public static class XmlFileParserFactory
    {
        public static IXmlFileParser CreateXmlFileParser(string xmlFilePath, IXmlDocumentLoader xmlDocumentLoader, IComponentLogger logger)
        {
            logger.Trace($"Loading svm image description file {xmlFilePath}");
            return new SvmImageDescriptionParser(xmlDocumentLoader.Load(xmlFilePath).Root,
                Path.GetDirectoryName(Path.GetFullPath(xmlFilePath)));
        }

        private class SvmImageDescriptionParser : IXmlFileParser
        {
            private readonly XElement _root;
            private readonly string _folder;

            public SvmImageDescriptionParser(XElement root, string folder)
            {
                _root = root;
                _folder = folder;
            }

            public string[] GetVendorInfoLocalizations() =>
                _root.Elements("VendorInfo").Select(element => (string)element.Attribute("language")).ToArray();

            public ProductInfo ExtractProductInfo(string localization)
            {
                var vendorInfo = ExtractVendorInfo(localization);
                return new ProductInfo(Version.Parse((string)_root.Attribute("version")), vendorInfo.ProductName, vendorInfo.Description,
                    (long)_root.Attribute("imageSize"));
            }

            public VendorInfo ExtractVendorInfo(string localization)
            {
                var element = _root.Elements("VendorInfo").Single(vendor => (string)vendor.Attribute("language") == localization);
                return new VendorInfo((string)element.Attribute("vendorName"), (string)element.Attribute("publisher"),
                    (string)element.Attribute("productName"), (string)element.Attribute("description"));
            }

            public ImageFileInfo ExtractImageFileInfo(ImageFileType imageFileType)
            {
                var element = _root.Elements("ImageFile").Single(file => (string)file.Attribute("type") == imageFileType.ToString());
                return new ImageFileInfo(imageFileType, Path.Combine(_folder, (string)element.Attribute("path")), (string)element.Attribute("hash"));
            }
        }
    }
}
