/*
 * Contract for cluster-wide Proxmox queries and VM lifecycle: listing nodes, storages and virtual
 * networks, creating a VM from SVM settings, and deleting a VM by its string identifier.
 */
using System.Collections.Generic;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces
{
    public interface IProxmoxHypervisorClient
    {
        IEnumerable<NodeModel> GetNodes();
        IEnumerable<StorageModel> GetStorages();
        IEnumerable<NetworkModel> GetVirtualNetworks();
        string CreateVirtualMachine(SvmGeneralSettings svmSettings);
        void DeleteVirtualMachine(string virtualMachineId);
        IEnumerable<VirtualMachineStatusModel> GetVirtualMachineStatusCollection();
    }
}
