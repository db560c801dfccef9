/*
 * Enumerates libvirt network kinds; Undefined is the default zero value.
 */
namespace Daldario.Viis.Hypervisors.Libvirt.Network;

public enum LibvirtNetworkType
{
    Undefined,
    NetworkAdapter,
    NamedNetwork
}
