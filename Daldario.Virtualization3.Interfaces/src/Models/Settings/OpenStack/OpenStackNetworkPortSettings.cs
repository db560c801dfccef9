/*
 * One port on an OpenStack network. It takes several IP addresses, unlike CommonNetworkSettings
 * with its single IpAddress. Nullable VlanId and PortSecurityEnabled mean not specified.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings.OpenStack;

public class OpenStackNetworkPortSettings
{
    public bool IsPrimary { get; set; }

    public NetworkAddressingType NetworkAddressingType { get; set; }

    public string[] IpAddresses { get; set; }

    public string Mask { get; set; }

    public string Gateway { get; set; }

    public int? VlanId { get; set; }

    public bool? PortSecurityEnabled { get; set; }

    public string[] SecurityGroupIds { get; set; }
}
