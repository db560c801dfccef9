/*
 * Lists the kinds of image file, with Unknown as the zero default.
 */
namespace Daldario.Viis.Hypervisors.ImageValidation
{
    public enum ImageFileType
    {
        Unknown = 0,
        Xva = 1,
        Vhdx = 2,
        Ova = 3,
        Qcow2 = 4,
        Zip = 5
    }
}
