/*
 * Reports whether a file exists at the given path by delegating to File.Exists.
 */
using System.IO;

namespace Daldario.Viis.Hypervisors.Core;

public class FileExistanceDetector : IFileExistanceDetector
{
    public bool IsExist(string filePath)
    {
        return File.Exists(filePath);
    }
}
