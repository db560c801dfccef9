/*
 * Connects to one Proxmox node and exposes its API as a single client. Create authenticates with
 * the configured credentials and works out which node answers at the connection address. It writes
 * that name into the shared command executor, and only then builds the host-level client and the
 * per-machine state controller over it. Every public method forwards to one of the two. Because
 * both share the executor, node-scoped requests from either go to the node chosen here.
 */
using System.Net;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;
using Daldario.Viis.Hypervisors.Proxmox.Settings;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Proxmox;
using Daldario.Virtualization.Proxmox.Dto;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi
{
    /// <summary>
    /// The Proxmox API of the node at the connection address, over the ticket-authenticated
    /// <see cref="HttpProxmoxClient"/>.
    /// </summary>
    public class ProxmoxApiClient : IProxmoxApiClient
    {
        private const string DefaultRealm = "pam";

        private readonly IProxmoxHypervisorClient _hypervisorClient;
        private readonly IProxmoxVirtualMachineStateController _stateController;

        /// <summary>
        /// Private so that instances come only from Create, after the node name is set.
        /// </summary>
        private ProxmoxApiClient(IProxmoxCommandExecutor commandExecutor, IComponentLogger logger)
        {
            _hypervisorClient = new ProxmoxHypervisorClient(commandExecutor, logger);
            _stateController = new ProxmoxVirtualMachineStateController(commandExecutor, logger);
        }

        /// <summary>
        /// Logs in (the first request does) and finds the node that answers at the connection
        /// address: the only node, or the one with an interface holding the host's address. The API
        /// port is the address's one, 8006 by default; a user name without a realm gets "@pam".
        /// </summary>
        public static IProxmoxApiClient Create(ProxmoxConnectionSettings connectionSettings, IComponentLogger parentComponentLogger)
        {
            var logger = parentComponentLogger.CreateChildLogger(typeof(ProxmoxApiClient));
            var host = connectionSettings.Address.Host;
            var userName = connectionSettings.CredentialSettings.UserName;
            // Example: "root" becomes "root@pam", while "admin@pve" stays as given.
            if (!userName.Contains('@'))
            {
                userName += "@" + DefaultRealm;
            }

            var httpClient = new HttpProxmoxClient(
                new ServiceAddress(host, connectionSettings.Address.Port.ValueOr(ServicePort.DefaultProxmoxPort)).ToString(),
                userName,
                connectionSettings.CredentialSettings.Password,
                logger);
            var commandExecutor = new ProxmoxCommandExecutor(httpClient);
            try
            {
                // Listed at the API root (isSudo false), since no node name is known yet.
                var nodes = commandExecutor.ExecuteGetRequest<NodeModel[]>("nodes", isSudo: false);
                // With one node no lookup is needed, so DNS is resolved only when several nodes
                // must be told apart. Every resolved address of the host takes part in the
                // comparison.
                var hostIpAddresses = nodes.Length == 1 ? Array.Empty<string>() : Dns.GetHostAddresses(host.AsString).Select(ip => ip.ToString()).ToArray();
                // Each node's interfaces are requested in turn until one holds a host address.
                // First throws InvalidOperationException when none does, and that failure goes
                // through the catch below.
                commandExecutor.NodeName = nodes.Length == 1
                    ? nodes[0].NodeName
                    : nodes.First(node => commandExecutor
                        .ExecuteGetRequest<NodeNetworkInterfaceDto[]>($"nodes/{node.NodeName}/network", isSudo: false)
                        .Any(networkInterface => hostIpAddresses.Contains(networkInterface.Address))).NodeName;
            }
            catch
            {
                // Any failure, whether from login, node listing or DNS, disposes the HTTP client
                // and rethrows the original exception with its stack.
                httpClient.Dispose();
                throw;
            }

            logger.Debug($"Proxmox node at {host}: '{commandExecutor.NodeName}'");
            // Built only now, with NodeName set, so the node-scoped requests of the sub-clients
            // have a node to go to.
            return new ProxmoxApiClient(commandExecutor, logger);
        }

        /// <summary>
        /// Listing, creating and deleting machines go to the host-level client; from
        /// StartVirtualMachine on, calls go to the state controller.
        /// </summary>
        public IEnumerable<NodeModel> GetNodes() => _hypervisorClient.GetNodes();

        public IEnumerable<StorageModel> GetStorages() => _hypervisorClient.GetStorages();

        public IEnumerable<NetworkModel> GetVirtualNetworks() => _hypervisorClient.GetVirtualNetworks();

        public string CreateVirtualMachine(SvmGeneralSettings svmSettings) => _hypervisorClient.CreateVirtualMachine(svmSettings);

        public void DeleteVirtualMachine(string virtualMachineId) => _hypervisorClient.DeleteVirtualMachine(virtualMachineId);

        public IEnumerable<VirtualMachineStatusModel> GetVirtualMachineStatusCollection() => _hypervisorClient.GetVirtualMachineStatusCollection();

        public void StartVirtualMachine(string virtualMachineId) => _stateController.StartVirtualMachine(virtualMachineId);

        public void StopVirtualMachine(string virtualMachineId) => _stateController.StopVirtualMachine(virtualMachineId);

        public void PowerOffVirtualMachine(string virtualMachineId) => _stateController.PowerOffVirtualMachine(virtualMachineId);

        public void PauseVirtualMachine(string virtualMachineId) => _stateController.PauseVirtualMachine(virtualMachineId);

        public VirtualMachineConfigModel GetVirtualMachineConfig(string virtualMachineId) => _stateController.GetVirtualMachineConfig(virtualMachineId);

        public VirtualMachineStatusModel GetVirtualMachineStatus(string virtualMachineId) => _stateController.GetVirtualMachineStatus(virtualMachineId);

        public void DeleteNetworks(string virtualMachineId, IEnumerable<string> networkNames) => _stateController.DeleteNetworks(virtualMachineId, networkNames);

        public void AddNetwork(string virtualMachineId, string networkAdapterName, string virtualNetworkName, string macAddress = "") =>
            _stateController.AddNetwork(virtualMachineId, networkAdapterName, virtualNetworkName, macAddress);

        public IEnumerable<NetworkInterfaceModel> GetNetworkInterfaces(string virtualMachineId) => _stateController.GetNetworkInterfaces(virtualMachineId);
    }
}
