/*
 * One image file's path with its hash.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Image;

public class SvmImageFileInfo
{
    public string Hash { get; set; }

    public string SvmImageFilePath { get; set; }
}
