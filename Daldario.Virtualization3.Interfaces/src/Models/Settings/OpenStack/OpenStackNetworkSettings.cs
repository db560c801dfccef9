/*
 * One OpenStack network by ID with its ports.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings.OpenStack;

public class OpenStackNetworkSettings
{
    public string NetworkId { get; set; }

    public OpenStackNetworkPortSettings[] Ports { get; set; }
}
