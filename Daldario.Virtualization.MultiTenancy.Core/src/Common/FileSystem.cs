/*
 * Reads a file's full text through System.IO.File, behind an interface.
 */
using System.IO;

namespace Daldario.Virtualization.MultiTenancy.Core.Common
{
    public class FileSystem : IFileSystem
    {
        public string ReadAllText(string filePath)
        {
            return File.ReadAllText(filePath);
        }
    }
}
