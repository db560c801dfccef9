/*
 * Answers whether a file exists at a given path.
 */
namespace Daldario.Viis.Hypervisors.Core
{
    public interface IFileExistanceDetector
    {
        bool IsExist(string filePath);
    }
}
