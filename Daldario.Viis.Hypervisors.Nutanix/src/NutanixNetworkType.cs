namespace Daldario.Viis.Hypervisors.Nutanix;

/// <summary>
/// How IP addresses are assigned on a cluster virtual network.
/// </summary>
public enum NutanixNetworkType
{    
    /// <summary>
    /// Unmanaged virtual network. HOST is responsible for the IP Address Management.
    /// </summary>
    Unmanaged,

    /// <summary>
    /// Nutanix provides DHCP server running on Controller VM.
    /// </summary>
    ManagedDhcp,

    /// <summary>
    /// Nutanix managed virtual network with DHCP service disabled. Accepts explicit IP address assignments from the user.
    /// </summary>
    ManagedStaticIp
}
