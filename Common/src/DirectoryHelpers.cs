/*
 * Compares and nests file system paths after resolving each one to a full path, so relative and
 * absolute forms of one location agree. Both methods return false for null or blank input. Both
 * drop trailing backslashes and compare case-insensitively with ordinal rules.
 */
using System;
using System.IO;

namespace Common
{
    public static class DirectoryHelpers
    {
        public static bool ComparePaths(string first, string second)
        {
            if (string.IsNullOrWhiteSpace(first) || string.IsNullOrWhiteSpace(second))
                return false;

            // Trimming backslashes makes C:\a\ and C:\a compare equal. Forward slashes are left as
            // they are.
            var firstPath = Path.GetFullPath(first).TrimEnd('\\');
            var secondPath = Path.GetFullPath(second).TrimEnd('\\');

            return string.Equals(firstPath, secondPath, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSubdirectoryOf(string directoryPath, string baseDirectoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath) || string.IsNullOrWhiteSpace(baseDirectoryPath))
                return false;

            // Example with backslash separators: the base C:\a\ trims to C:\a. C:\a\b then matches
            // because the character after the prefix is a separator, while C:\ab does not.
            var fullDirectoryPath = Path.GetFullPath(directoryPath).TrimEnd('\\');
            var fullBaseDirectoryPath = Path.GetFullPath(baseDirectoryPath).TrimEnd('\\');

            // The prefix must end at a directory separator: a base of /a/b does not match /a/bc, and
            // a path counts as under itself.
            return fullDirectoryPath.StartsWith(fullBaseDirectoryPath, StringComparison.OrdinalIgnoreCase)
                && (fullDirectoryPath.Length == fullBaseDirectoryPath.Length
                    || fullBaseDirectoryPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                    || fullDirectoryPath[fullBaseDirectoryPath.Length] == Path.DirectorySeparatorChar
                    || fullDirectoryPath[fullBaseDirectoryPath.Length] == Path.AltDirectorySeparatorChar);
        }
    }
}
