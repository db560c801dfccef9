namespace Daldario.Viis.Hypervisors.ImageValidation.PublisherVendorInfo
{
    /// <summary>
    /// The vendor texts of an image description in one localization.
    /// </summary>
    public class VendorInfo
    {
        public VendorInfo(string vendorName, string publisher, string productName, string description)
        {
            VendorName = vendorName;
            Publisher = publisher;
            ProductName = productName;
            Description = description;
        }

        public string VendorName { get; }
        public string Publisher { get; }
        public string ProductName { get; }
        public string Description { get; }
    }
}
