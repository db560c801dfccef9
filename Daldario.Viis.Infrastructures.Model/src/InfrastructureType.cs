/*
 * Supported virtualization platforms; values follow declaration order, so inserting a member
 * shifts the numbers of every member after it.
 */
namespace Daldario.Viis.Infrastructures.Model
{
    public enum InfrastructureType
    {
        Libvirt,
        Xen,
        Proxmox,
        VmWare,
        Fake,
        Rosplatforma,
        BasisVControl,
        FusionCompute,
        NutanixPrism,
        TionixOpenStack,
        OpenStack,
        VkCloudOpenStack,
        ALTVirtualizationServer,
        AstraLinux,
        NumaVServer
    }
}
