/*
 * Contract for acting on a single virtual machine, identified by its string id. It covers changing
 * the VM's power state, reading its configuration and status, and listing, removing or adding its
 * network adapters.
 */
using System.Collections.Generic;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces
{
    public interface IProxmoxVirtualMachineStateController
    {
        void StartVirtualMachine(string virtualMachineId);
        void StopVirtualMachine(string virtualMachineId);
        void PowerOffVirtualMachine(string virtualMachineId);
        void PauseVirtualMachine(string virtualMachineId);
        VirtualMachineConfigModel GetVirtualMachineConfig(string virtualMachineId);
        VirtualMachineStatusModel GetVirtualMachineStatus(string virtualMachineId);
        void DeleteNetworks(string virtualMachineId, IEnumerable<string> networkNames);
        void AddNetwork(string virtualMachineId, string networkAdapterName, string virtualNetworkName,
            string macAddress = "");
        IEnumerable<NetworkInterfaceModel> GetNetworkInterfaces(string virtualMachineId);
    }
}
