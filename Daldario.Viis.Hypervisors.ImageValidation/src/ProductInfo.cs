using System;

namespace Daldario.Viis.Hypervisors.ImageValidation
{
    /// <summary>
    /// The product an SVM image carries: its version, name and description, and the image size in
    /// bytes.
    /// </summary>
    public class ProductInfo
    {
        public ProductInfo(Version version, string productName, string description, long imageSize)
        {
            Version = version;
            ProductName = productName;
            Description = description;
            ImageSize = imageSize;
        }

        public Version Version { get; }
        public string ProductName { get; }
        public string Description { get; }
        public long ImageSize { get; }
    }
}
