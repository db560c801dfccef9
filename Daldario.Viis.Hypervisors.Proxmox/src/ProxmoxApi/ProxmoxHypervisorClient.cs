/*
 * Wraps the hypervisor's REST API for node, storage, network and VM operations through an
 * IProxmoxCommandExecutor. Reads return the deserialized models directly. Create and delete send a
 * request that yields a task id, then block in ProxmoxTaskAwaiter until that task stops, throwing
 * if it did not end with OK. The isSudo flag is interpreted by the executor: here nodes and the
 * next free id are read without it, and every other call uses it.
 */
using System.Web;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi
{
    /// <inheritdoc />
    public class ProxmoxHypervisorClient : IProxmoxHypervisorClient
    {
        private readonly ProxmoxTaskAwaiter _taskAwaiter;
        private readonly IProxmoxCommandExecutor _commandExecutor;

        /// <summary>
        ///     Proxmox client constructor.
        /// </summary>
        public ProxmoxHypervisorClient(IProxmoxCommandExecutor commandExecutor, IComponentLogger parentComponentLogger)
        {
            _commandExecutor = commandExecutor;
            var logger = parentComponentLogger.CreateChildLogger(GetType());
            // The awaiter shares this executor, so task polling goes through the same connection
            // and privilege handling as the requests themselves.
            _taskAwaiter = new ProxmoxTaskAwaiter(commandExecutor, logger);
        }

        /// <inheritdoc />
        public IEnumerable<NodeModel> GetNodes()
        {
            return _commandExecutor.ExecuteGetRequest<IEnumerable<NodeModel>>("nodes", isSudo: false);
        }

        /// <inheritdoc />
        public IEnumerable<StorageModel> GetStorages()
        {
            return _commandExecutor.ExecuteGetRequest<IEnumerable<StorageModel>>("storage", isSudo: true);
        }

        /// <inheritdoc />
        public IEnumerable<NetworkModel> GetVirtualNetworks()
        {
            return _commandExecutor.ExecuteGetRequest<IEnumerable<NetworkModel>>("network", isSudo: true);
        }

        /// <inheritdoc />
        public string CreateVirtualMachine(SvmGeneralSettings svmSettings)
        {
            // The id is read before creation and sent as vmid, so the method can return it without
            // parsing the task result.
            var newVirtualMachineId = GetUnusedVirtualMachineId();
            // An empty parsed collection renders its pairs as a URL-encoded query string, which is
            // how these parameters reach the POST URL below.
            var startVirtualMachineParameters = HttpUtility.ParseQueryString(string.Empty);
            startVirtualMachineParameters.Add("cores", 2.ToString());
            startVirtualMachineParameters.Add("ide0", "none,media=cdrom");

            // Settings hold RAM in bytes; the converted megabyte value is sent as text.
            startVirtualMachineParameters.Add(
                "memory",
                MemoryUnitConverter.ConvertBytesToMegabytes(svmSettings.RandomAccessMemorySize).ToString()
            );

            startVirtualMachineParameters.Add("name", svmSettings.Name);
            startVirtualMachineParameters.Add("numa", "0");
            startVirtualMachineParameters.Add("ostype", "l26");
            startVirtualMachineParameters.Add("sockets", "1");
            // Storage name from the disk settings, size 30 and writethrough caching; for storage
            // named local-lvm this reads local-lvm:30,cache=writethrough.
            startVirtualMachineParameters.Add("virtio0", $"{svmSettings.SvmDisk.Name}:30,cache=writethrough");
            startVirtualMachineParameters.Add("vmid", newVirtualMachineId);

            startVirtualMachineParameters.Add(
                "description",
                KvmDeploymentConstants.BuildSvmTitleUsingVersion(svmSettings.Version)
            );

            // Enables the guest agent, which GetNetworkInterfaces in the state controller later
            // queries.
            startVirtualMachineParameters.Add("agent", value: "1");
            var responseRequestMessage = _commandExecutor.PreparePostRequest(
                $"qemu?{startVirtualMachineParameters}",
                isSudo: true
            );

            // The response is the id of the asynchronous creation task, not the VM id.
            var task = _commandExecutor.ExecuteRequest<string>(responseRequestMessage);

            // If the task ends with a status other than OK, the awaiter throws and no id is
            // returned.
            _taskAwaiter.WaitForTask(task);
            return newVirtualMachineId;
        }

        /// <inheritdoc />
        public void DeleteVirtualMachine(string virtualMachineId)
        {
            // Deletion is asynchronous too; the method returns only after the task stops with OK,
            // and throws otherwise.
            var task = _commandExecutor.ExecuteDeleteRequest<string>($"qemu/{virtualMachineId}", isSudo: true);
            _taskAwaiter.WaitForTask(task);
        }

        /// <inheritdoc />
        public IEnumerable<VirtualMachineStatusModel> GetVirtualMachineStatusCollection()
        {
            return _commandExecutor.ExecuteGetRequest<IEnumerable<VirtualMachineStatusModel>>("qemu", isSudo: true);
        }

        /// <summary>
        ///     Returns machine's id that is not used.
        /// </summary>
        private string GetUnusedVirtualMachineId()
        {
            // The API returns the next free id as a string, which is used unchanged as vmid.
            return _commandExecutor.ExecuteGetRequest<string>("cluster/nextid", isSudo: false);
        }
    }
}
