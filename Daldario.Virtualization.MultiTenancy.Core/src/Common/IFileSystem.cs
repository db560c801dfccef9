/*
 * Abstraction for reading a whole file as text, so callers can substitute it.
 */
namespace Daldario.Virtualization.MultiTenancy.Core.Common
{
    public interface IFileSystem
    {
        string ReadAllText(string filePath);
    }
}
