/*
 * Kinds of file packed in an OVA archive; Undefined is zero and the rest count up from one.
 */
namespace Daldario.Viis.Hypervisors.ImageValidation.OvaValidation
{
    public enum PackedFileType
    {
        Undefined = 0,
        Certificate,
        Manifest,
        PackageDescriptor,
        DiskImage
    }
}
