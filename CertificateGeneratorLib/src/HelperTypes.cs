/*
 * Lists the machine's unicast IP addresses, filtered by address family, each paired with the
 * network interface it belongs to. GetAdapterAddresses walks every interface and its unicast
 * addresses in the order the system reports them, and CheckSelection decides which families pass.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CertificateGeneratorLib;

public struct NetworkAddress
{
    public IPAddress IpAddress { get; set; }
    public NetworkInterface Adapter { get; set; }
}

public enum AddressSelectionType
{
    IpV4,
    IpV6,
    IpAll
}

public static class NetworkInterfaces
{
    /// <summary>
    /// IpAll accepts only IPv4 and IPv6, so any other family is dropped; an undefined selection
    /// value throws ArgumentOutOfRangeException.
    /// </summary>
    private static bool CheckSelection(AddressSelectionType type, AddressFamily family)
    {
        switch (type)
        {
            case AddressSelectionType.IpAll:
                return family == AddressFamily.InterNetwork || family == AddressFamily.InterNetworkV6;
            case AddressSelectionType.IpV4:
                return family == AddressFamily.InterNetwork;
            case AddressSelectionType.IpV6:
                return family == AddressFamily.InterNetworkV6;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, "Out of range");
        }
    }

    /// <summary>
    ///     Returns the unicast addresses of all network interfaces that match the selection type
    /// </summary>
    public static List<NetworkAddress> GetAdapterAddresses(AddressSelectionType type = AddressSelectionType.IpV4)
    {
        var networkAddresses = new List<NetworkAddress>();
        var allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        foreach (var networkInterface in allNetworkInterfaces)
        {
            var ipInterfaceProperties = networkInterface.GetIPProperties();
            // Interfaces with no IP properties or no unicast addresses are skipped.
            if (ipInterfaceProperties is not { UnicastAddresses.Count: > 0 }) continue;
            foreach (var cua in ipInterfaceProperties.UnicastAddresses)
            {
                var address = cua.Address;
                if (!CheckSelection(type, address.AddressFamily)) continue;
                // Each kept address holds a reference to its adapter.
                networkAddresses.Add(new NetworkAddress { Adapter = networkInterface, IpAddress = address });
            }
        }

        // Empty when no interface has a matching address.
        return networkAddresses;
    }
}
