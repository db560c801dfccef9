using System;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.ImageValidation.PublisherVendorInfo;

namespace Daldario.Viis.Hypervisors.ImageValidation.XmlParsers
{
    /// <summary>
    /// Passes every call to the given parser and reports any failure of it as an unsupported image
    /// description.
    /// </summary>
    public class XmlFileParserWithDiagnosticsExceptionOnFailure : IXmlFileParser
    {
        private readonly IXmlFileParser _xmlFileParser;

        public XmlFileParserWithDiagnosticsExceptionOnFailure(IXmlFileParser xmlFileParser)
        {
            _xmlFileParser = xmlFileParser;
        }

        public string[] GetVendorInfoLocalizations() => Call(() => _xmlFileParser.GetVendorInfoLocalizations());

        public ProductInfo ExtractProductInfo(string localization) => Call(() => _xmlFileParser.ExtractProductInfo(localization));

        public VendorInfo ExtractVendorInfo(string localization) => Call(() => _xmlFileParser.ExtractVendorInfo(localization));

        public ImageFileInfo ExtractImageFileInfo(ImageFileType imageFileType) => Call(() => _xmlFileParser.ExtractImageFileInfo(imageFileType));

        private static T Call<T>(Func<T> parse)
        {
            try
            {
                return parse();
            }
            catch (Exception exception) when (exception is not DiagnosticsException)
            {
                throw new DiagnosticsException(ProblemCodes.SvmImageDescriptionFileFormatIsNotSupported,
                    RecommendationCodes.SpecifyValidSvmImage, exception);
            }
        }
    }
}
