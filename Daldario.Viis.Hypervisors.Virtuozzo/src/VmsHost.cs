using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Virtuozzo.Deployment;
using Daldario.Viis.Hypervisors.Virtuozzo.Extensions;
using Daldario.Viis.Hypervisors.Virtuozzo.Models;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Virtuozzo
{
    /// <summary>
    /// A node of the management service, on which SVMs are deployed. Its state, storage,
    /// networks and machines are read from the service on every access; networks belong to the
    /// node's cluster when it has one.
    /// </summary>
    public sealed class VmsHost : IHypervisor, IVirtualInfrastructureEx
    {
        /// <summary>
        /// The node metric holding its free memory in bytes.
        /// </summary>
        private const string FreeMemoryMetric = "free_memory";

        private readonly VmsApiClient _vmsClient;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly IComponentLogger _logger;

        public VmsHost(VmsApiClient vmsClient, NodeDto node, HypervisorType hypervisorType, ISshClientFactory sshClientFactory, IComponentLogger parentComponentLogger)
        {
            _vmsClient = vmsClient;
            _sshClientFactory = sshClientFactory;
            _logger = parentComponentLogger.CreateChildLogger(GetType(), node.Name);
            Id = node.NodeId.ToString();
            Name = node.Name;
            ClusterId = node.ClusterId;
            Address = new HostAddress(node.IpAddress);
            HypervisorType = hypervisorType;
        }

        public string Id { get; }

        public string Name { get; }

        public int? ClusterId { get; }

        /// <summary>
        /// Where the node is reached over SSH.
        /// </summary>
        public HostAddress Address { get; }

        public HypervisorType HypervisorType { get; }

        public HypervisorState HypervisorState
        {
            get
            {
                var node = _vmsClient.GetNodeAsync(Id).GetResult();
                if (node.MaintenanceStatus == "IN_MAINTENANCE")
                {
                    return HypervisorState.Maintenance;
                }

                return node.Status switch
                {
                    "ON" or "ONLINE" => HypervisorState.Running,
                    "OFF" => HypervisorState.Stopped,
                    _ => HypervisorState.Unknown,
                };
            }
        }

        /// <summary>
        /// The node's storage cluster, if it has one.
        /// </summary>
        public IList<IVirtualDisk> Disks => _vmsClient.GetNodeAsync(Id).GetResult().VstorageClusterId.HasValue
            ? new List<IVirtualDisk> { new VmsVirtualDisk(_vmsClient.GetVstorageClusterInfoAsync(Id).GetResult()) }
            : new List<IVirtualDisk>();

        public IList<IVirtualNetwork> Networks => (ClusterId.HasValue
                ? _vmsClient.GetClusterNetworksAsync(ClusterId.Value).GetResult()
                : _vmsClient.GetNodeNetworksAsync(Id).GetResult())
            .Select(network => (IVirtualNetwork)new VmsVirtualNetwork(network))
            .ToList();

        public IList<IVirtualMachine> Machines => _vmsClient.GetVirtualMachinesAsync().GetResult()
            .Where(vm => vm.NodeId.ToString() == Id)
            .Select(vm => (IVirtualMachine)new VmsVirtualMachine(_vmsClient, this, vm, _logger))
            .ToList();

        /// <summary>
        /// Names of the machines in the node's cluster (of the node alone when it has none), where a
        /// new machine's name must be unique.
        /// </summary>
        public IEnumerable<string> ClusterWideVmNames => _vmsClient.GetVirtualMachinesAsync().GetResult()
            .Where(vm => ClusterId.HasValue ? vm.ClusterId == ClusterId : vm.NodeId.ToString() == Id)
            .Select(vm => vm.Name)
            .ToList();

        public long AvailablePhysicalMemory =>
            _vmsClient.GetNodeAsync(Id).GetResult().Metrics is { } metrics &&
            metrics.TryGetValue(FreeMemoryMetric, out var freeMemory) &&
            freeMemory.TryGetNumber(out var freeMemoryBytes)
                ? (long)freeMemoryBytes
                : 0;

        public IEnumerable<IVirtualInfrastructureEx> ManagedHosts => Enumerable.Empty<IVirtualInfrastructureEx>();

        /// <summary>
        /// The node is reached through the session's connection.
        /// </summary>
        public bool IsConnected => true;

        public void Connect()
        {
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
        }

        public IJob DeleteVirtualMachine(IVirtualMachine virtualMachine) => ((VmsVirtualMachine)virtualMachine).Delete();

        public IDeploymentToken CreateDeploymentToken() => new VmsDeploymentToken(this, _vmsClient, _sshClientFactory, _logger);
    }
}
