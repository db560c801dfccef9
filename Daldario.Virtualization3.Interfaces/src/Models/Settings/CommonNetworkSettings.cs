/*
 * One network interface for a non-OpenStack deployment. Address, mask and gateway are strings;
 * VlanId is nullable, so it can stay unset.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings;

public class CommonNetworkSettings
{
    public string NetworkId { get; set; }

    public bool IsPrimary { get; set; }

    public NetworkAddressingType NetworkAddressingType { get; set; }

    public string IpAddress { get; set; }

    public string Mask { get; set; }

    public string Gateway { get; set; }

    public int? VlanId { get; set; }
}
