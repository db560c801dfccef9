/*
 * Lists a virtual machine's network cards by filtering its hardware devices to VirtualEthernetCard
 * and its subtypes; the filter runs lazily, when the result is enumerated.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using System.Collections.Generic;
    using System.Linq;

    using VimApi;

    public static class VirtualMachineConfigInfoExtensions
    {
        public static IEnumerable<VirtualEthernetCard> GetVirtualEthernetCards(this VirtualMachineConfigInfo virtualMachineConfiguration)
        {
            return virtualMachineConfiguration
                .hardware
                .device
                .Where(hardwareDevice => hardwareDevice is VirtualEthernetCard)
                .Cast<VirtualEthernetCard>();
        }
    }
}
