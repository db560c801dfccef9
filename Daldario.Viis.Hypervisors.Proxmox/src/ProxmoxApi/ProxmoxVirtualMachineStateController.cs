/*
 * Controls the power state and configuration of a VM identified by id, through
 * IProxmoxCommandExecutor. State changes and config edits each receive a task id and wait on
 * ProxmoxTaskAwaiter. They return only after that task stops with OK, and throw otherwise. Config
 * and status reads return the deserialized model directly. The guest-agent interface query never
 * throws and yields an empty list on failure.
 */
using System.Web;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi
{
    /// <inheritdoc />
    public class ProxmoxVirtualMachineStateController : IProxmoxVirtualMachineStateController
    {
        private readonly IComponentLogger _logger;
        private readonly ProxmoxTaskAwaiter _taskAwaiter;
        private readonly IProxmoxCommandExecutor _commandExecutor;

        /// <summary>
        ///     State controller constructor.
        /// </summary>
        public ProxmoxVirtualMachineStateController(IProxmoxCommandExecutor commandExecutor, IComponentLogger parentComponentLogger)
        {
            _commandExecutor = commandExecutor;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
            // Shares this controller's logger as parent and the same executor, so task polling
            // uses the same connection as the requests.
            _taskAwaiter = new ProxmoxTaskAwaiter(commandExecutor, _logger);
        }

        /// <inheritdoc />
        public void StartVirtualMachine(string virtualMachineId)
        {
            var task = _commandExecutor.ExecutePostRequest<string>(
                $"qemu/{virtualMachineId}/status/start",
                isSudo: true
            );

            // Returning normally means the start task stopped with OK.
            _taskAwaiter.WaitForTask(task);
        }

        /// <inheritdoc />
        public void StopVirtualMachine(string virtualMachineId)
        {
            // Shutdown asks the guest to shut down, unlike PowerOffVirtualMachine, which uses
            // stop.
            var task = _commandExecutor.ExecutePostRequest<string>(
                $"qemu/{virtualMachineId}/status/shutdown",
                isSudo: true
            );

            _taskAwaiter.WaitForTask(task);
        }

        /// <inheritdoc />
        public void PowerOffVirtualMachine(string virtualMachineId)
        {
            // Stop ends the VM without guest cooperation; the wait covers only the hypervisor
            // task.
            var task = _commandExecutor.ExecutePostRequest<string>(
                $"qemu/{virtualMachineId}/status/stop",
                isSudo: true
            );

            _taskAwaiter.WaitForTask(task);
        }

        /// <inheritdoc />
        public void PauseVirtualMachine(string virtualMachineId)
        {
            // Suspend pauses the VM in place rather than shutting it down.
            var task = _commandExecutor.ExecutePostRequest<string>(
                $"qemu/{virtualMachineId}/status/suspend",
                isSudo: true
            );

            _taskAwaiter.WaitForTask(task);
        }

        /// <inheritdoc />
        public VirtualMachineConfigModel GetVirtualMachineConfig(string virtualMachineId)
        {
            return _commandExecutor.ExecuteGetRequest<VirtualMachineConfigModel>(
                $"qemu/{virtualMachineId}/config",
                isSudo: true
            );
        }

        /// <inheritdoc />
        public VirtualMachineStatusModel GetVirtualMachineStatus(string virtualMachineId)
        {
            return _commandExecutor.ExecuteGetRequest<VirtualMachineStatusModel>(
                $"qemu/{virtualMachineId}/status/current",
                isSudo: true
            );
        }

        /// <inheritdoc />
        public void DeleteNetworks(string virtualMachineId, IEnumerable<string> networkNames)
        {
            // Names are joined with commas into one delete parameter, so net0 and net1 give
            // delete=net0,net1 and both are removed by a single task.
            var requestMessage = _commandExecutor.PreparePostRequest(
                $"qemu/{virtualMachineId}/config?delete=" + string.Join(",", networkNames),
                isSudo: true
            );

            var task = _commandExecutor.ExecuteRequest<string>(requestMessage);
            _taskAwaiter.WaitForTask(task);
        }

        /// <inheritdoc />
        public void AddNetwork(string virtualMachineId, string networkAdapterName, string virtualNetworkName, string macAddress = "")
        {
            var networkParameters = HttpUtility.ParseQueryString(string.Empty);
            // The adapter name, such as net0, is the config key, and the descriptor is its value;
            // the collection encodes the = and , characters when it is rendered into the URL.
            networkParameters.Add(networkAdapterName, ConstructNetworkAdapterDescriptor(virtualNetworkName, macAddress));
            var responseRequestMessage = _commandExecutor.PreparePostRequest(
                $"qemu/{virtualMachineId}/config?{networkParameters}",
                isSudo: true
            );

            var task = _commandExecutor.ExecuteRequest<string>(responseRequestMessage);

            // Adding a network is a config change that runs as a task, so the method blocks until
            // that task stops with OK.
            _taskAwaiter.WaitForTask(task);
        }

        /// <summary>
        /// Constructs the network adapter description to use in Proxmox virtual machine configuration.
        /// </summary>
        /// <remarks>
        /// Examples of this network configuration lines for the Proxmox virtual machine:
        ///     net0: virtio=4A:11:22:00:00:A2,bridge=vmbr0
        ///     net1: virtio,bridge=vmbr1
        /// </remarks>
        private static string ConstructNetworkAdapterDescriptor(string virtualNetworkName, string macAddress)
        {
            // For MAC 4A:11:22:00:00:A2 and network vmbr0 the result is
            // virtio=4A:11:22:00:00:A2,bridge=vmbr0; for an empty MAC it is virtio,bridge=vmbr0.
            var macPart = "virtio";
            // Both null and empty strings mean no MAC is written, which is also the default when
            // the argument is omitted.
            if (!string.IsNullOrEmpty(macAddress))
            {
                macPart += $"={macAddress}";
            }

            var bridgePart = $"bridge={virtualNetworkName}";
            return string.Join(",", macPart, bridgePart);
        }

        /// <inheritdoc />
        public IEnumerable<NetworkInterfaceModel> GetNetworkInterfaces(string virtualMachineId)
        {
            try
            {
                // Runs the guest agent command network-get-interfaces; CreateVirtualMachine
                // enables the agent with agent=1.
                var qemuAgentResult =
                    _commandExecutor.ExecutePostRequest<QemuAgentResultModel<NetworkInterfaceModel[]>>(
                        $"qemu/{virtualMachineId}/agent?command=network-get-interfaces",
                        isSudo: true
                    );

                // A null response becomes an empty sequence; otherwise the agent's array is
                // returned as it came.
                return qemuAgentResult == null ? Enumerable.Empty<NetworkInterfaceModel>() : qemuAgentResult.Result;
            }
            catch (Exception e)
            {
                // Any exception is logged as a warning and turned into an empty result, so callers
                // cannot tell a failed query from a machine with no interfaces.
                _logger.Warn($"Failed to get proxmox network interfaces. {e}");
                return Enumerable.Empty<NetworkInterfaceModel>();
            }
        }
    }
}
