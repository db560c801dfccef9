/*
 * Splits a file path into its directory or file name, and throws instead of returning null or
 * empty.
 */
using System;
using System.IO;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class PathOperations
    {
        public static string GetDirectoryNameOrThrow(string filePath)
        {
            var directoryName = Path.GetDirectoryName(filePath);
            // A bare file name such as "a.txt" gives an empty directory, and a root path gives
            // null; both throw.
            if (string.IsNullOrEmpty(directoryName))
                throw new Exception($"Failed to get directory for file path '{filePath}'");

            return directoryName;
        }

        public static string GetFileNameOrThrow(string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            // A path ending in a directory separator has an empty file name and throws.
            if (string.IsNullOrEmpty(fileName))
                throw new Exception($"Failed to get file name for file path '{filePath}'");

            return fileName;
        }
    }
}
