namespace Daldario.Viis.Hypervisors.Kvm.Common;

/// <summary>
/// Holds UNIX OS-related constants.
/// </summary>
public static class UnixEnvironment
{
    /// <summary>
    /// Represents a new line character in UNIX OS.
    /// </summary>
    public const string NewLine = "\n";

    /// <summary>
    /// Represents a MAC-address octets delimiter in UNIX OS.
    /// </summary>
    public const string MacAddressOctetsDelimiter = ":";

    /// <summary>
    /// Represents a temp directory UNIX path.
    /// </summary>
    public static readonly UnixPath TempDirectoryPath = new("/var/tmp");
}
