using Daldario.Viis.Hypervisors.Core;
using XenAPI;

namespace Daldario.Viis.Hypervisors.Xen.Converters
{
    public static class VirtualMachineStateConverter
    {
        /// <summary>
        /// A power state the host reports that has no counterpart becomes Unknown.
        /// </summary>
        public static VirtualMachineState ConvertState(vm_power_state powerState) => powerState switch
        {
            vm_power_state.Running => VirtualMachineState.On,
            vm_power_state.Halted => VirtualMachineState.Off,
            vm_power_state.Paused => VirtualMachineState.Paused,
            vm_power_state.Suspended => VirtualMachineState.Suspended,
            _ => VirtualMachineState.Unknown
        };
    }
}
