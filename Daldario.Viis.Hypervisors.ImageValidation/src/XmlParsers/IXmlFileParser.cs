/*
 * Contract for reading, from an XML file, the vendor and product details for each localization,
 * and the image file info for a given ImageFileType.
 */
using Daldario.Viis.Hypervisors.ImageValidation.PublisherVendorInfo;

namespace Daldario.Viis.Hypervisors.ImageValidation.XmlParsers
{
    public interface IXmlFileParser
    {
        string[] GetVendorInfoLocalizations();
        ProductInfo ExtractProductInfo(string localization);
        VendorInfo ExtractVendorInfo(string localization);
        ImageFileInfo ExtractImageFileInfo(ImageFileType imageFileType);
    }
}
