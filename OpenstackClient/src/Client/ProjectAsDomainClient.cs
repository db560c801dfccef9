/*
 * Acts as a project client for a project that is really a domain, so callers can use the same
 * IProjectClientEx interface for both. The constructor passes no region and no service types to
 * the base, sets an empty session cookie and marks the state Connected at once. List calls return
 * completed tasks with empty results. Most other calls throw an OpenstackException that names the
 * operation and the project. The only shared state is the base class Lock and the connection
 * state, which the disposal check reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Exceptions;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;


namespace OpenstackClient.Client
{
    /// <summary>
    /// Client for project that is actually domain
    /// </summary>
    public sealed class ProjectAsDomainClient: KeystoneServiceClientBase, IProjectClientEx
    {
        /// <summary>
        /// The base receives null for the region id and an empty ServiceType array. The child
        /// logger is created with this type and the project Id.
        /// </summary>
        public ProjectAsDomainClient(Uri address, string apiVersion, string unscopedSessionCookie, ProjectDetails projectDetails,
            IOpenstackSettingsProvider settingsProvider, IHttpExtensionsFactory httpExtensionsFactory, Daldario.VIIS.Logging.IComponentLogger parentLogger) :
            base(address, apiVersion, null, Array.Empty<ServiceType>(), settingsProvider, httpExtensionsFactory, parentLogger.CreateChildLogger(typeof(ProjectAsDomainClient), projectDetails.Id))
        {
            ProjectDetails = projectDetails;
            // The session cookie is set to empty, and no later call in this class replaces it.
            UpdateSessionCookie(string.Empty);
            // SetConnectionState_NoLock is called without taking Lock because no other thread can
            // reach the object while its constructor runs. ConnectionStatus reports Connected
            // right after construction.
            SetConnectionState_NoLock(ConnectionState.Connected, ConnectionStateReason.None, string.Empty, null);
        }

        public ProjectDetails ProjectDetails { get; }

        public ConnectionStatusInfo ConnectionStatus
        {
            get
            {
                // Returns the base status, which the constructor set to Connected.
                return base.ConnectionStatus;
            }
        }

        public Task<DomainDetails[]> GetDomainsAsync(IDictionary<string, string> parameters = null)
        {
            // Completes at once with an empty array instead of throwing, like the other list
            // calls.
            return Task.FromResult(Array.Empty<DomainDetails>());
        }

        public IReadOnlyDictionary<ServiceType, Endpoint[]> GetEndpoints()
        {
            return new Dictionary<ServiceType, Endpoint[]>();
        }

        public void UpdateProjectSessionCookie(string unscopedSessionCookie)
        {
            // The cookie argument is not stored. Under Lock, the call only checks that the client
            // has not been disposed.
            lock (Lock)
            {
                CheckConnectionNotDisposed_NoLock();
            }
        }

        public void ReconnectServices()
        {
            // The helper always throws before it returns, so this call throws even though its Task
            // result is discarded.
            OperationNotSupported(nameof(ReconnectServices));
        }

        public Task<IEnumerable<VmDetails>> GetVmsAsync(IDictionary<string, string> parameters = null)
        {
            // List calls complete synchronously with an empty sequence. A caller that enumerates
            // VMs, networks or images across projects therefore gets nothing for a domain instead
            // of an error.
            return GetEmptyList<VmDetails>();
        }

        public Task<VmDetails> GetVmAsync(string vmUuid, IDictionary<string, string> parameters = null)
        {
            // This method is not async, so the exception leaves the call directly instead of being
            // stored in a returned Task. The caller's try block must cover the call itself, not
            // only the await.
            return OperationNotSupported<VmDetails>(nameof(GetVmAsync));
        }

        public Task<Port> GetPortAsync(string portUuid, IDictionary<string, string> parameters = null)
        {
            return OperationNotSupported<Port>(nameof(GetPortAsync));
        }

        public Task<Port> CreatePortAsync(Port port, IDictionary<string, string> parameters = null)
        {
            return OperationNotSupported<Port>(nameof(CreatePortAsync));
        }

        public Task<Port> UpdatePortAsync(string portUuid, Port port, IDictionary<string, string> parameters = null)
        {
            return OperationNotSupported<Port>(nameof(UpdatePortAsync));
        }

        public Task DeletePortAsync(string portUuid, IDictionary<string, string> parameters = null)
        {
            return OperationNotSupported(nameof(DeletePortAsync));
        }

        public Task<IEnumerable<PortInterface>> GetPortInterfacesAsync(string vmUuid, IDictionary<string, string> parameters = null)
        {
            return GetEmptyList<PortInterface>();
        }

        public Task<PortInterface> CreatePortInterfaceAsync(string vmUuid, PortInterface nic)
        {
            return OperationNotSupported<PortInterface>(nameof(CreatePortInterfaceAsync));
        }

        public Task DeletePortInterfaceAsync(string vmUuid, string portId)
        {
            return OperationNotSupported(nameof(DeletePortInterfaceAsync));
        }

        public Task<IEnumerable<Network>> GetNetworksAsync(IDictionary<string, string> parameters = null)
        {
            return GetEmptyList<Network>();
        }

        public Task<IEnumerable<FlavorDetails>> GetFlavorsAsync(IDictionary<string, string> parameters = null)
        {
            return GetEmptyList<FlavorDetails>();
        }

        public Task<Image> CreateImage(string name)
        {
            return OperationNotSupported<Image>(nameof(CreateImage));
        }

        public Task UploadImage(Func<Action<int>> getProgressChangedAction, CancellationToken cancellationToken, string imageUuid, string imagePath)
        {
            return OperationNotSupported(nameof(UploadImage));
        }

        public Task<IEnumerable<Image>> GetImageList(IDictionary<string, string> parameters = null)
        {
            return GetEmptyList<Image>();
        }

        public Task<Image> GetImage(string imageId, IDictionary<string, string> parameters = null)
        {
            return OperationNotSupported<Image>(nameof(GetImage));
        }

        public Task DeleteImage(string imageId)
        {
            return OperationNotSupported(nameof(DeleteImage));
        }

        public Task<VmDetails> CreateVirtualMachineAsync(VmDetails vm)
        {
            return OperationNotSupported<VmDetails>(nameof(CreateVirtualMachineAsync));
        }

        public Task DeleteVirtualMachineAsync(string vmId)
        {
            return OperationNotSupported(nameof(DeleteVirtualMachineAsync));
        }

        public Task PerformVirtualMachineActionAsync(string vmId, VirtualMachineRequestType requestType)
        {
            return OperationNotSupported(nameof(PerformVirtualMachineActionAsync));
        }

        public Task<IEnumerable<VolumeTypeDetails>> GetVolumeTypesAsync(IDictionary<string, string> parameters = null)
        {
            return GetEmptyList<VolumeTypeDetails>();
        }

        public Task<VolumeDetails> CreateVolumeAsync(VolumeDetails volumeDetails, IDictionary<string, string> parameters = null)
        {
            return OperationNotSupported<VolumeDetails>(nameof(CreateVolumeAsync));
        }

        public Task<VolumeDetails> GetVolumeAsync(string volumeId, IDictionary<string, string> parameters = null)
        {
            return OperationNotSupported<VolumeDetails>(nameof(GetVolumeAsync));
        }

        public Task DeleteVolumeAsync(string volumeId, IDictionary<string, string> parameters = null)
        {
            return OperationNotSupported(nameof(DeleteVolumeAsync));
        }

        public Task<LimitsDetails> GetLimitsAsync(IDictionary<string, string> parameters = null)
        {
            return OperationNotSupported<LimitsDetails>(nameof(GetLimitsAsync));
        }

        public Task<IEnumerable<SecurityGroupDetails>> GetSecurityGroupsAsync(IDictionary<string, string> parameters = null)
        {
            return GetEmptyList<SecurityGroupDetails>();
        }

        public Task<IEnumerable<ServerGroupDetails>> GetServerGroupsAsync(IDictionary<string, string> parameters = null)
        {
            return GetEmptyList<ServerGroupDetails>();
        }

        public Task<IEnumerable<AvailabilityZoneDetails>> GetAvailabilityZonesAsync(IDictionary<string, string> parameters = null)
        {
            return GetEmptyList<AvailabilityZoneDetails>();
        }

        public Task<IEnumerable<HypervisorDetails>> GetHypervisorsAsync(IDictionary<string, string> parameters = null)
        {
            return GetEmptyList<HypervisorDetails>();
        }

        /// <summary>
        /// Enumerable.Empty returns a shared empty sequence, so each call allocates only the
        /// completed Task.
        /// </summary>
        private Task<IEnumerable<T>> GetEmptyList<T>()
        {
            return Task.FromResult(Enumerable.Empty<T>());
        }

        /// <summary>
        /// Never returns normally. The disposal check runs first under Lock. If that check passes,
        /// the not-supported OpenstackException is thrown, carrying the operation name and
        /// ProjectDetails formatted through its ToString.
        /// </summary>
        private Task OperationNotSupported(string operationName)
        {
            lock (Lock)
            {
                CheckConnectionNotDisposed_NoLock();
                throw new OpenstackException($"{nameof(ProjectAsDomainClient)}: Project '{ProjectDetails}' is domain. Operation '{operationName}' not supported.");
            }
        }

        /// <summary>
        /// Throws the same not-supported OpenstackException as the non-generic helper, under Lock
        /// but without the disposal check. The Task&lt;T&gt; return type only lets callers return
        /// the call in place of a result.
        /// </summary>
        private Task<T> OperationNotSupported<T>(string operationName)
        {
            lock (Lock)
                throw new OpenstackException($"{nameof(ProjectAsDomainClient)}: Project '{ProjectDetails}' is domain. Operation '{operationName}' not supported.");
        }
    }
}
