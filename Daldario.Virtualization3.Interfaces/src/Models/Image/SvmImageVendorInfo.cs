/*
 * Vendor and product text for one language of an SVM image manifest.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Image;

public class SvmImageVendorInfo
{
    public string ProductName { get; set; }

    public string VendorName { get; set; }

    public string Description { get; set; }

    public string Publisher { get; set; }
}
