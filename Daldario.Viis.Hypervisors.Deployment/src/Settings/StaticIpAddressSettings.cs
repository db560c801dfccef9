using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Collections;
using System.Net;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the static network address of network adapter.
/// </summary>
public class StaticIpAddressSettings : SimplexSettings
{
    /// <summary>
    /// The settings of static network address on network adapter: (Address, Mask, Gateway).
    /// </summary>
    /// <param name="staticAddress">
    /// Value that specifies static IP address.
    /// </param>
    /// <param name="networkMask">
    /// (Optional) Value that specifies network mask.
    /// </param>
    /// <param name="gatewayAddress">
    /// (Optional) Value that specifies gateway address.
    /// </param>
    public StaticIpAddressSettings(string staticAddress, string? networkMask, string? gatewayAddress)
    {
        Address = staticAddress;
        Mask = networkMask;
        Gateway = gatewayAddress;

        // The broadcast address is computed only when a mask is given, so it stays null without
        // one.
        if (Mask != null)
        {
            Broadcast = CalculateBroadcastAddress(staticAddress, networkMask);
        }
    }

    /// <summary>
    /// Gets static IP address.
    /// </summary>
    public string Address { get; }

    /// <summary>
    /// Gets network mask.
    /// </summary>
    public string? Mask { get; }

    /// <summary>
    /// Gets broadcast address.
    /// </summary>
    public string? Broadcast { get; }

    /// <summary>
    /// Gets gateway address.
    /// </summary>
    public string? Gateway { get; }

    /// <summary>
    /// Calculate broadcast address by IP address and subnet mask.
    /// </summary>
    /// <param name="ipAddress">Value that specifies IP address.</param>
    /// <param name="networkMask">Value that specifies network mask.</param>
    private static string CalculateBroadcastAddress(string ipAddress, string networkMask)
    {
        // Assumes both strings parse as addresses of the same family; a bad string throws
        // FormatException, and a length mismatch makes Or throw.
        BitArray ip = new(IPAddress.Parse(ipAddress).GetAddressBytes());
        BitArray netMask = new(IPAddress.Parse(networkMask).GetAddressBytes());

        BitArray broadcast = ip.Or(netMask.Not());

        // Rounds the bit count up to whole bytes: 32 bits need 4 bytes.
        byte[] broadcastAddressBytes = new byte[(broadcast.Length - 1) / 8 + 1];
        broadcast.CopyTo(broadcastAddressBytes, 0);
        return new IPAddress(broadcastAddressBytes).ToString();
    }
}
