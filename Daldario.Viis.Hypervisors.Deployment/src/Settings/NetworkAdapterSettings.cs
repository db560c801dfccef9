using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the network and VLAN settings of the network interface of a virtual machine.
/// </summary>
public class NetworkAdapterSettings : SimplexSettings
{
    /// <summary>
    /// The settings of network adapter: (Proxy or Management or Test), (Isolated or NAT or Bridged), Static IP address or not.
    /// </summary>
    /// <param name="attachedNetwork">
    /// The network list that should be applied.
    /// </param>
    /// <param name="isPrimaryNetwork">
    /// Is the network one of inside list?
    /// </param>
    /// <param name="addressingType">
    /// Is the network assigned via DHCP or static?
    /// </param>
    /// <param name="staticIpAddressSettings">
    /// [May Be Null] Static network address settings.
    /// </param>
    /// <param name="vlanSettings">
    /// [May Be Null] VLAN settings.
    /// </param>
    /// <param name="macAddress">
    /// [May Be Null] A MAC adress of network interface.
    /// </param>
    public NetworkAdapterSettings(IVirtualNetwork attachedNetwork,
        bool isPrimaryNetwork,
        NetworkAddressingType addressingType,
        StaticIpAddressSettings? staticIpAddressSettings = null,
        VlanSettings? vlanSettings = null,
        string? macAddress = null)
    {
        // The optional values are stored as Maybe wrappers, so a null argument becomes an empty
        // value, not a null property.
        AttachedNetwork = attachedNetwork;
        IsPrimaryNetwork = isPrimaryNetwork;
        AddressingType = addressingType;
        StaticIpAddressSettings = staticIpAddressSettings;
        VlanSettings = vlanSettings;
        MacAddress = macAddress;
    }

    /// <summary>
    /// Gets the settings of network that should be used in complex network on deployment.
    /// </summary>
    public IVirtualNetwork AttachedNetwork { get; }

    /// <summary>
    /// Specifies whether adapter assigned to one of networks inside list or not. 
    /// </summary>
    public bool IsPrimaryNetwork { get; }

    /// <summary>
    /// Gets the type of assiging network address assignments: via DHCP or Static IP address.
    /// </summary>
    public NetworkAddressingType AddressingType { get; }

    /// <summary>
    /// Gets the settings of static network address assignments.
    /// </summary>
    public Maybe<StaticIpAddressSettings> StaticIpAddressSettings { get; private set; }

    /// <summary>
    /// Gets the VLAN settings of network interface.
    /// </summary>
    public Maybe<VlanSettings> VlanSettings { get; private set; }

    /// <summary>
    /// Only non-null arguments replace current values, so this method cannot clear a setting that
    /// is already set.
    /// </summary>
    public void UpdateWith(StaticIpAddressSettings? staticIpAddressSettings = null, VlanSettings? vlanSettings = null)
    {
        if (staticIpAddressSettings is not null)
        {
            StaticIpAddressSettings = staticIpAddressSettings;
        }

        if (vlanSettings is not null)
        {
            VlanSettings = vlanSettings;
        }
    }

    /// <summary>
    /// Unlike the other properties this one is publicly settable, so it can be assigned after
    /// construction.
    /// </summary>
    public string? MacAddress { get; set; }
}
