namespace Daldario.Viis.Hypervisors.Kvm.Common;

using System.Net.NetworkInformation;

/// <summary>
/// The class representing a physical network address of device in UNIX OS.
/// </summary>
public class UnixPhysicalAddress
{
    /// <summary>
    /// ToString writes these octets back as lowercase, colon-separated hex pairs.
    /// </summary>
    private readonly byte[] _physicalAddressOctets;

    /// <summary>
    /// Parses physical address from the string representation to the one recognized by UNIX OS.
    /// </summary>
    /// <param name="physicalAddress">
    /// The string representation of the physical address.
    /// </param>
    /// <returns>
    /// The parsed physical address.
    /// </returns>
    public static UnixPhysicalAddress Parse(string physicalAddress)
    {
        // Unix-style colons are replaced with the dashes that PhysicalAddress.Parse accepts. For
        // example, "08:00:27:f4:a8:d5" becomes "08-00-27-F4-A8-D5".
        var physicalAddressWithDashes = physicalAddress.ToUpperInvariant().Replace(UnixEnvironment.MacAddressOctetsDelimiter, "-");

        // An input that cannot be parsed throws from PhysicalAddress.Parse.
        return new UnixPhysicalAddress(PhysicalAddress.Parse(physicalAddressWithDashes).GetAddressBytes());
    }

    private UnixPhysicalAddress(byte[] physicalAddressBytes) => _physicalAddressOctets = physicalAddressBytes;

    /// <summary>
    /// Indicates whether the physical address is a loopback one.
    /// </summary>
    public bool IsLoopback => _physicalAddressOctets.All(octet => octet == 0);

    /// <inheritdoc cref="object.ToString"/>
    public override string ToString() => string.Join(UnixEnvironment.MacAddressOctetsDelimiter, _physicalAddressOctets.Select(octet => octet.ToString("x2")));
}
