namespace Daldario.Viis.Hypervisors.Kvm.Common;

using Daldario.Viis.Hypervisors.Common.Extensions;

/// <summary>
/// Represents a path in UNIX OS.
/// </summary>
public class UnixPath
{
    /// <summary>
    /// Combine puts this separator between its parts without checking for one already there, so
    /// "/var/tmp/" combined with "a" gives "/var/tmp//a".
    /// </summary>
    private const char DirectorySeparatorChar = '/';

    /// <summary>
    /// The string representation of the path.
    /// </summary>
    public string AsString { get; }

    /// <summary>
    /// Instantiates the object with the given string representation.
    /// </summary>
    /// <param name="path">
    /// The string representation.
    /// </param>
    public UnixPath(string path) => AsString = path;

    /// <summary>
    /// Generates a random file name.
    /// </summary>
    /// <returns>
    /// The random file name.
    /// </returns>
    public static string GetRandomFileName() => Path.GetRandomFileName();

    /// <summary>
    /// Combines two file paths into a single path.
    /// </summary>
    /// <param name="path1">
    /// The directory.
    /// </param>
    /// <param name="path2">
    /// The file or subdirectory.
    /// </param>
    /// <returns>
    /// The combined path.
    /// </returns>
    public static UnixPath Combine(UnixPath path1, UnixPath path2) => Combine(path1.AsString, path2.AsString);

    /// <summary>
    /// Combines a file path with a file name into a single path.
    /// </summary>
    /// <param name="path">
    /// The directory.
    /// </param>
    /// <param name="nodeName">
    /// The file or subdirectory.
    /// </param>
    /// <returns>
    /// The combined path.
    /// </returns>
    public static UnixPath Combine(UnixPath path, string nodeName) => Combine(path.AsString, nodeName);

    /// <summary>
    /// Combines two file paths into a single path.
    /// </summary>
    /// <param name="path1">
    /// The directory..
    /// </param>
    /// <param name="path2">
    /// The file or subdirectory.
    /// </param>
    /// <returns>
    /// The combined path.
    /// </returns>
    public static UnixPath Combine(string path1, string path2) => new(path1 + DirectorySeparatorChar + path2);

    /// <summary>
    /// Retrieves a file name from the path.
    /// </summary>
    /// <param name="path">
    /// The path.
    /// </param>
    /// <returns>
    /// The file name.
    /// </returns>
    public static string GetFileName(UnixPath path) => path.AsString.TrimSubstringBeforeLast(DirectorySeparatorChar).TrimStart(DirectorySeparatorChar);

    /// <summary>
    /// Retrieves a directory path from the path.
    /// </summary>
    /// <param name="path">
    /// The path.
    /// </param>
    /// <returns>
    /// The directory path.
    /// </returns>
    public static UnixPath GetDirectoryPath(UnixPath path)
    {
        // Dropping the file name keeps the trailing separator: "/var/tmp/a.sh" becomes
        // "/var/tmp/".
        var fileName = GetFileName(path);
        // A path with no separator gives an empty directory path.
        return new UnixPath(path.AsString.TrimPostfix(fileName, recursive: false));
    }

    /// <inheritdoc cref="object.ToString"/>
    public override string ToString() => AsString;
}
