namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces
{
    /// <summary>
    /// The connected Proxmox API of one node: host-level calls and per-machine calls together.
    /// </summary>
    public interface IProxmoxApiClient : IProxmoxHypervisorClient, IProxmoxVirtualMachineStateController
    {
    }
}
