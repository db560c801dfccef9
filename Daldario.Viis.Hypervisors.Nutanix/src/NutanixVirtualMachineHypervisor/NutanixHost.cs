/*
 * Represents one cluster host over the session's shared API client. Nothing is cached but the host
 * record from construction, which supplies Id, Name and the cluster UUID. State, memory, disks,
 * networks and machines are fetched from the API on every read. Connect, Disconnect and Dispose do
 * nothing because the session owns the client.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Nutanix.Deployment;
using Daldario.Viis.Hypervisors.Nutanix.Interfaces;
using Daldario.Viis.Hypervisors.Nutanix.Models.V20;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Nutanix.NutanixVirtualMachineHypervisor;

/// <summary>
/// One host of the cluster. It shares the session's API client; networks and storage containers
/// are the cluster's, VMs those placed on this host.
/// </summary>
public sealed class NutanixHost : HypervisorBase, IHypervisor
{
    private readonly INutanixApiClient _apiClient;
    private readonly HostInfoDtoV2 _hostInfo;
    private readonly ISshClientFactory _sshClientFactory;
    private readonly IComponentLogger _logger;

    public NutanixHost(INutanixApiClient apiClient, HostInfoDtoV2 hostInfo, ISshClientFactory sshClientFactory, IComponentLogger parentComponentLogger)
    {
        _apiClient = apiClient;
        _hostInfo = hostInfo;
        _sshClientFactory = sshClientFactory;
        _logger = parentComponentLogger.CreateChildLogger(GetType(), hostInfo.Uuid);
    }

    public override string Id => _hostInfo.Uuid;

    public override string Name => _hostInfo.Name;

    public override HypervisorType HypervisorType => HypervisorType.Nutanix;

    public override bool IsConnected => true;

    /// <summary>
    /// Only an explicit true maintenance flag gives Maintenance; false or null counts as Running.
    /// </summary>
    public HypervisorState HypervisorState => CurrentHostInfo.HostInMaintenanceMode == true ? HypervisorState.Maintenance : HypervisorState.Running;

    /// <summary>
    /// Containers with no cluster UUID are kept along with those of this host's cluster.
    /// </summary>
    public IList<IVirtualDisk> Disks => _apiClient.GetStorageContainersV2Async().GetResult()
        .Where(x => x.ClusterUuid == null || x.ClusterUuid == _hostInfo.ClusterUuid)
        .Select(x => (IVirtualDisk)new NutanixVirtualDisk(x))
        .ToList();

    public IList<IVirtualNetwork> Networks => VirtualNetworks.Cast<IVirtualNetwork>().ToList();

    public IList<IVirtualMachine> Machines
    {
        get
        {
            // Networks are read once and shared by every VM built in this call. The VM list is the
            // whole cluster's, filtered to the VMs whose host UUID equals this host's Id.
            var networks = VirtualNetworks;
            return _apiClient.GetVirtualMachinesV2Async(true).GetResult()
                .Where(x => x.HostUuid == Id)
                .Select(x => (IVirtualMachine)new NutanixVirtualMachine(_apiClient, x, networks, _logger))
                .ToList();
        }
    }

    /// <summary>
    /// Capacity less the part in use, from the usage in parts per million.
    /// </summary>
    public long AvailablePhysicalMemory
    {
        get
        {
            var hostInfo = CurrentHostInfo;
            // Example: a capacity of 68,719,476,736 bytes at 250,000 ppm gives 68,719,476,736 −
            // 17,179,869,184 = 51,539,607,552. A missing capacity gives 0, and missing stats give
            // the full capacity. Multiplying before dividing keeps the fraction.
            var capacity = hostInfo.MemoryCapacityInBytes ?? 0;
            return capacity - capacity * (hostInfo.Stats?.HypervisorMemoryUsagePpm ?? 0) / 1_000_000;
        }
    }

    /// <summary>
    /// The cast throws InvalidCastException for a machine not created by this provider.
    /// </summary>
    public IJob DeleteVirtualMachine(IVirtualMachine virtualMachine) => ((NutanixVirtualMachine)virtualMachine).Delete();

    public IDeploymentToken CreateDeploymentToken() => new NutanixDeploymentToken(this, _apiClient, _sshClientFactory, _logger);

    public override void Connect()
    {
    }

    public override void Disconnect()
    {
    }

    public override void Dispose()
    {
    }

    internal IReadOnlyList<NutanixVirtualNetwork> VirtualNetworks =>
        _apiClient.GetNetworksV2Async().GetResult().Select(x => new NutanixVirtualNetwork(x)).ToArray();

    /// <summary>
    /// Re-reads every host; Single throws if this host is no longer listed or is listed twice.
    /// </summary>
    private HostInfoDtoV2 CurrentHostInfo => _apiClient.GetHostsV2Async().GetResult().Single(x => x.Uuid == Id);
}
