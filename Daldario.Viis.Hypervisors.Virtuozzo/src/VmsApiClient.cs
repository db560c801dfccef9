/*
 * Every call goes through one VmsRestHandler that this client creates and disposes. Single-object
 * reads await the reply and return its Result member. List reads go through GetPaginatedAsync,
 * which requests page after page and joins the items. Writes pass their fields as a string
 * dictionary, so numbers and flags are turned into text first.
 */
using System.Text.Json;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.Virtuozzo.Models;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Virtuozzo;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Virtuozzo
{
    /// <summary>
    /// The calls of the management service (https://{address}/api/0/) that deployment and the
    /// inventory need, sent through the session-cookie handler of the inventory facade. Calls that
    /// start work on the service answer with a task (see <see cref="VmsTaskJob"/>).
    /// </summary>
    public sealed class VmsApiClient : IDisposable
    {
        /// <summary>
        /// Sent as the limit of each page request, and used as the divisor that turns the reported
        /// Total into a page count.
        /// </summary>
        private const int PerPage = 100;

        /// <summary>
        /// Built in the constructor and owned by this client; Dispose passes on to it.
        /// </summary>
        private readonly VmsRestHandler _restHandler;

        public VmsApiClient(ServiceAddress address, string username, string password, IComponentLogger parentComponentLogger)
        {
            _restHandler = new VmsRestHandler(address, username, password, parentComponentLogger);
        }

        /// <summary>
        /// VmsSession calls this right after creating the client, then GetVersionAsync, before
        /// handing the client to any host.
        /// </summary>
        public Task AuthorizeAsync() => _restHandler.AuthorizeAsync();

        /// <summary>
        /// This is the only path given with a leading slash; all the others are written relative.
        /// </summary>
        public async Task<VersionDto> GetVersionAsync() => (await _restHandler.GetAsync<VersionResultDto>("/api/version").ConfigureAwait(false)).Result;

        public Task<NodeDto[]> GetNodesAsync() => GetPaginatedAsync<NodeDto, NodeListResultDto>("node");

        public async Task<NodeDto> GetNodeAsync(string nodeId) => (await _restHandler.GetAsync<NodeResultDto>($"node/{nodeId}").ConfigureAwait(false)).Result;

        /// <summary>
        /// The virt_type filter goes with every page request, because GetPaginatedAsync writes page
        /// and limit into this same dictionary.
        /// </summary>
        public Task<VmInfoDto[]> GetVirtualMachinesAsync() =>
            GetPaginatedAsync<VmInfoDto, VmListResultDto>("vm", new Dictionary<string, string> { ["virt_type"] = "VM" });

        public async Task<VmInfoDto> GetVirtualMachineAsync(int vmId) => (await _restHandler.GetAsync<VmInfoResultDto>($"vm/{vmId}").ConfigureAwait(false)).Result;

        /// <summary>
        /// A stopped machine without disks on the node; the description marks it as an SVM.
        /// </summary>
        public Task<VmInfoResultDto> CreateVmAsync(string nodeId, SvmGeneralSettings svmSettings) =>
            _restHandler.PostAsync<VmInfoResultDto>("vm", new Dictionary<string, string>
            {
                ["node_id"] = nodeId,
                ["virt_type"] = "VM",
                ["name"] = svmSettings.Name,
                ["description"] = KvmDeploymentConstants.BuildSvmTitleUsingVersion(svmSettings.Version),
                ["memory_size"] = MemoryUnitConverter.ConvertBytesToMegabytes(svmSettings.RandomAccessMemorySize).ToString(),
            });

        /// <summary>
        /// The operation is one of vm_start, vm_stop, vm_reset, vm_pause, vm_suspend, vm_resume.
        /// </summary>
        public Task<ResponseDto> ChangeVmStateAsync(int vmId, string operation, bool force) =>
            _restHandler.PostAsync<ResponseDto>($"vm/{vmId}/state", new Dictionary<string, string>
            {
                ["operation"] = operation,
                ["force"] = force ? "true" : "false",
            });

        public Task<ResponseDto> DeleteVmAsync(int vmId) => _restHandler.DeleteAsync<ResponseDto>($"vm/{vmId}");

        /// <summary>
        /// Makes the service read the machine's state and guest addresses again.
        /// </summary>
        public Task<ResponseDto> ForceRefreshVmStatusAsync(int vmId) => _restHandler.PostAsync<ResponseDto>($"vm/{vmId}/refresh_status");

        /// <summary>
        /// Attaches the image file on the node as a new hard disk.
        /// </summary>
        public Task<DeviceInfoResultDto> AddHardDiskAsync(int vmId, UnixPath imagePath) =>
            _restHandler.PostAsync<DeviceInfoResultDto>($"vm/{vmId}/device", new Dictionary<string, string>
            {
                ["device_type"] = "HARD_DISK",
                ["image_path"] = imagePath.AsString,
            });

        /// <summary>
        /// Without a MAC address the service chooses one.
        /// </summary>
        public Task<DeviceInfoResultDto> AddNetworkAdapterAsync(int vmId, int virtualNetworkId, string? macAddress)
        {
            var parameters = new Dictionary<string, string>
            {
                ["device_type"] = "NETWORK_ADAPTER",
                ["virtual_network_id"] = virtualNetworkId.ToString(),
            };
            // An empty string is treated like null, so an empty mac_address field never reaches
            // the service.
            if (!string.IsNullOrEmpty(macAddress))
            {
                parameters["mac_address"] = macAddress;
            }

            // Uses the same device endpoint as AddHardDiskAsync; device_type selects the kind of
            // device created.
            return _restHandler.PostAsync<DeviceInfoResultDto>($"vm/{vmId}/device", parameters);
        }

        public Task<ResponseDto> DeleteDeviceAsync(int vmId, int deviceId) => _restHandler.DeleteAsync<ResponseDto>($"vm/{vmId}/device/{deviceId}");

        /// <summary>
        /// Reads the machine's device list narrowed to network adapters, page by page.
        /// </summary>
        public Task<VmsNetworkAdapterDto[]> GetNetworkAdaptersAsync(int vmId) =>
            GetPaginatedAsync<VmsNetworkAdapterDto, VmsNetworkAdapterResultDto>(
                $"vm/{vmId}/device", new Dictionary<string, string> { ["device_type"] = "NETWORK_ADAPTER" });

        /// <summary>
        /// The whole array is sent as one form field of JSON text, each entry an object with index
        /// and type keys taken from BootDeviceDto's attributes.
        /// </summary>
        public Task<ResponseDto> SetBootDevicesAsync(int vmId, BootDeviceDto[] bootDevices) =>
            _restHandler.PostAsync<ResponseDto>($"vm/{vmId}/boot_order", new Dictionary<string, string>
            {
                ["boot_devices"] = JsonSerializer.Serialize(bootDevices),
            });

        /// <summary>
        /// Runs a shell command in the guest through its guest tools.
        /// </summary>
        public Task<ResponseDto> ExecuteCommandAsync(int vmId, string command) =>
            _restHandler.PostAsync<ResponseDto>($"vm/{vmId}/exec", new Dictionary<string, string> { ["command"] = command });

        /// <summary>
        /// The node and cluster variants differ only in the path prefix; VmsHost uses the cluster
        /// lists when the node has a cluster id.
        /// </summary>
        public async Task<NetworkInfoDto> GetNodeNetworkAsync(string nodeId, int networkId) =>
            (await _restHandler.GetAsync<VmsNetworkInfoResultDto>($"node/{nodeId}/v_network/{networkId}").ConfigureAwait(false)).Result;

        public async Task<NetworkInfoDto> GetClusterNetworkAsync(int clusterId, int networkId) =>
            (await _restHandler.GetAsync<VmsNetworkInfoResultDto>($"cluster/{clusterId}/v_network/{networkId}").ConfigureAwait(false)).Result;

        public Task<NetworkInfoDto[]> GetNodeNetworksAsync(string nodeId) =>
            GetPaginatedAsync<NetworkInfoDto, VmsVNetworkInfoListResultDto>($"node/{nodeId}/v_network");

        public Task<NetworkInfoDto[]> GetClusterNetworksAsync(int clusterId) =>
            GetPaginatedAsync<NetworkInfoDto, VmsVNetworkInfoListResultDto>($"cluster/{clusterId}/v_network");

        public async Task<VstorageClusterInfoDto> GetVstorageClusterInfoAsync(string nodeId) =>
            (await _restHandler.GetAsync<VstorageClusterInfoResultDto>($"node/{nodeId}/vstorage_cluster_info").ConfigureAwait(false)).Result;

        /// <summary>
        /// Lets the key log in as root on the node for the given number of seconds.
        /// </summary>
        public Task<PublicKeyInfoResultDto> AddSshPublicKeyAsync(string nodeId, string publicKey, int lifetime) =>
            _restHandler.PostAsync<PublicKeyInfoResultDto>($"node/{nodeId}/ssh_key", new Dictionary<string, string>
            {
                ["public_key"] = publicKey,
                ["lifetime"] = lifetime.ToString(),
            });

        public Task<ResponseDto> DeleteSshPublicKeyAsync(string nodeId, long publicKeyId) =>
            _restHandler.DeleteAsync<ResponseDto>($"node/{nodeId}/ssh_key/{publicKeyId}");

        /// <summary>
        /// VmsTaskJob reads this once a second while the task is RUNNING; the reply's Result member
        /// is the task.
        /// </summary>
        public async Task<TaskInfoDto> GetTaskInfoAsync(string taskId) =>
            (await _restHandler.GetAsync<VmsTaskInfoResultDto>($"task/{taskId}").ConfigureAwait(false)).Result;

        /// <summary>
        /// VmsSession calls this from Disconnect and when Connect fails.
        /// </summary>
        public void Dispose() => _restHandler.Dispose();

        /// <summary>
        /// Reads every page ("page", "limit") and joins them.
        /// </summary>
        private async Task<TItem[]> GetPaginatedAsync<TItem, TResult>(string requestUri, IDictionary<string, string>? parameters = null)
            where TResult : PaginatedListResultDtoBase<TItem>
        {
            // A caller's dictionary is used as is, so page and limit are written into it; without
            // one, a fresh dictionary is made.
            parameters ??= new Dictionary<string, string>();
            var result = new List<TItem>();
            // Starting the bound at 1 makes the first request happen before Total is known; every
            // reply then recomputes the bound.
            var totalPages = 1;
            for (var page = 1; page <= totalPages; page++)
            {
                parameters["page"] = page.ToString();
                parameters["limit"] = PerPage.ToString();
                // Each reply is unwrapped to its Paginator, and its Items are appended in page
                // order.
                var paginator = (await _restHandler.GetAsync<TResult>(requestUri, parameters).ConfigureAwait(false)).Paginator;
                result.AddRange(paginator.Items);
                // Ceiling division: Total 250 gives (250 + 99) / 100 = 3 pages, Total 100 gives 1,
                // and Total 0 gives 0, so the loop stops after the first request.
                totalPages = (paginator.Total + PerPage - 1) / PerPage;
            }

            return result.ToArray();
        }
    }
}
