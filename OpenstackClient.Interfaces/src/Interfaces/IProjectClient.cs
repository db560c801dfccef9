namespace OpenstackClient.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using OpenstackClient.Model;

    /// <summary>
    /// Interface that describes Openstack project client.
    /// </summary>
    public interface IProjectClient
    {
        /// <summary>
        /// Project details.
        /// </summary>
        ProjectDetails ProjectDetails { get; }

        /// <summary>
        /// Project client connection status.
        /// </summary>
        ConnectionStatusInfo ConnectionStatus { get; }

        /// <summary>
        /// Gets Openstack domains
        /// </summary>
        /// <param name="parameters">Get domains parameters</param>
        /// <returns>Openstack domains</returns>
        Task<DomainDetails[]> GetDomainsAsync(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets Openstack virtual machines
        /// </summary>
        /// <param name="parameters">Get virtual machines parameters</param>
        /// <returns>Openstack virtual machines</returns>
        Task<IEnumerable<VmDetails>> GetVmsAsync(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets Openstack virtual machine
        /// </summary>
        /// <param name="vmUuid">Virtual machine identifier</param>
        /// <param name="parameters">Get virtual machine parameters</param>
        /// <returns>Openstack virtual machine</returns>
        Task<VmDetails> GetVmAsync(string vmUuid, IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets Openstack port
        /// </summary>
        /// <param name="portUuid">Port identifier</param>
        /// <param name="parameters">Get port parameters</param>
        /// <returns>Openstack port</returns>
        Task<Port> GetPortAsync(string portUuid, IDictionary<string, string> parameters = null);

        /// <summary>
        /// Creates Openstack port
        /// </summary>
        /// <param name="port">Port</param>
        /// <param name="parameters">Create port parameters</param>
        /// <returns>Created port</returns>
        Task<Port> CreatePortAsync(Port port, IDictionary<string, string> parameters = null);

        /// <summary>
        /// Updates Openstack port
        /// </summary>
        /// <param name="portUuid">Port identifier</param>
        /// <param name="port">Port data</param>
        /// <param name="parameters">Update port parameters</param>
        /// <returns>Updated port</returns>
        Task<Port> UpdatePortAsync(string portUuid, Port port, IDictionary<string, string> parameters = null);

        /// <summary>
        /// Deletes Openstack port
        /// </summary>
        /// <param name="portUuid">Port identifier</param>
        /// <param name="parameters">Delete port parameters</param>
        /// <returns>Task</returns>
        Task DeletePortAsync(string portUuid, IDictionary<string, string> parameters = null);

        /// <summary>
        /// Get Openstack port interfaces
        /// </summary>
        /// <param name="vmUuid">Virtual machine identifier</param>
        /// <param name="parameters">Get port interfaces parameters</param>
        /// <returns>Port interfaces</returns>
        Task<IEnumerable<PortInterface>> GetPortInterfacesAsync(string vmUuid, IDictionary<string, string> parameters = null);

        /// <summary>
        /// Creates Openstack port interface.
        /// </summary>
        /// <param name="vmUuid">Virtual machine identifier</param>
        /// <param name="portInterface">Port interface</param>
        /// <returns>Port interface</returns>
        Task<PortInterface> CreatePortInterfaceAsync(string vmUuid, PortInterface portInterface);

        /// <summary>
        /// Deletes Openstack port interface.
        /// </summary>
        /// <param name="vmUuid">Virtual machine identifier</param>
        /// <param name="portId">Port identifier</param>
        /// <returns>Task</returns>
        Task DeletePortInterfaceAsync(string vmUuid, string portId);

        /// <summary>
        /// Gets Openstack networks
        /// </summary>
        /// <param name="parameters">Get networks parameters</param>
        /// <returns>Openstack networks</returns>
        Task<IEnumerable<Network>> GetNetworksAsync(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets Openstack flavors
        /// </summary>
        /// <param name="parameters">Get flavors parameters</param>
        /// <returns>Openstack flavors</returns>
        Task<IEnumerable<FlavorDetails>> GetFlavorsAsync(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Create image
        /// </summary>
        /// <param name="name">Image name</param>
        /// <returns>Image</returns>
        Task<Image> CreateImage(string name);

        /// <summary>
        /// Upload image
        /// </summary>
        /// <param name="getProgressChangedAction">Progress indicator function</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="imageUuid">Image identifier</param>
        /// <param name="imagePath">Image path</param>
        /// <returns>Task</returns>
        Task UploadImage(
            Func<Action<int>> getProgressChangedAction,
            System.Threading.CancellationToken cancellationToken,
            string imageUuid,
            string imagePath);

        /// <summary>
        /// Get image list
        /// </summary>
        /// <param name="parameters">Get image list parameters</param>
        /// <returns>Images</returns>
        Task<IEnumerable<Image>> GetImageList(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets image.
        /// </summary>
        /// <param name="imageId">Image identifier.</param>
        /// <param name="parameters">Get image parameters.</param>
        /// <returns>Image.</returns>
        Task<Image> GetImage(string imageId, IDictionary<string, string> parameters = null);

        /// <summary>
        /// Delete image.
        /// </summary>
        /// <param name="imageId">Image identifier.</param>
        /// <returns>Task.</returns>
        Task DeleteImage(
            string imageId);

        /// <summary>
        /// Create virtual machine
        /// </summary>
        /// <param name="vm">Virtual machine</param>
        /// <returns>Virtual machine</returns>
        Task<VmDetails> CreateVirtualMachineAsync(VmDetails vm);

        /// <summary>
        /// Delete virtual machine
        /// </summary>
        /// <param name="vmId">Virtual machine id</param>
        /// <returns>Task</returns>
        Task DeleteVirtualMachineAsync(string vmId);

        /// <summary>
        /// Perform virtual machine action
        /// </summary>
        /// <param name="vmId">Virtual machine id</param>
        /// <param name="requestType">Virtual machine request type</param>
        /// <returns>Task</returns>
        Task PerformVirtualMachineActionAsync(
            string vmId,
            VirtualMachineRequestType requestType);

        /// <summary>
        /// Gets volume types.
        /// </summary>
        /// <param name="parameters">Get volume types parameters.</param>
        /// <returns>Volume types.</returns>
        Task<IEnumerable<VolumeTypeDetails>> GetVolumeTypesAsync(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Creates volume.
        /// </summary>
        /// <param name="volumeDetails">Volume details.</param>
        /// <param name="parameters">Create volume parameters.</param>
        /// <returns>Created volume details.</returns>
        Task<VolumeDetails> CreateVolumeAsync(VolumeDetails volumeDetails, IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets volume.
        /// </summary>
        /// <param name="volumeId">Volume identifier.</param>
        /// <param name="parameters">Get volume parameters.</param>
        /// <returns>Volume.</returns>
        Task<VolumeDetails> GetVolumeAsync(string volumeId, IDictionary<string, string> parameters = null);

        /// <summary>
        /// Deletes volume.
        /// </summary>
        /// <param name="volumeId">Volume identifier.</param>
        /// <param name="parameters">Delete volume parameters.</param>
        /// <returns>Task.</returns>
        Task DeleteVolumeAsync(string volumeId, IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets compute services limits.
        /// </summary>
        /// <param name="parameters">Get compute services limits parameters.</param>
        /// <returns>Compute services limits.</returns>
        Task<LimitsDetails> GetLimitsAsync(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets security groups.
        /// </summary>
        /// <param name="parameters">Get security groups parameters.</param>
        /// <returns>Security groups.</returns>
        Task<IEnumerable<SecurityGroupDetails>> GetSecurityGroupsAsync(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets server groups.
        /// </summary>
        /// <param name="parameters">Get server groups parameters.</param>
        /// <returns>Server groups.</returns>
        Task<IEnumerable<ServerGroupDetails>> GetServerGroupsAsync(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets availability zones.
        /// </summary>
        /// <param name="parameters">Get availability zones parameters.</param>
        /// <returns>Availability zones.</returns>
        Task<IEnumerable<AvailabilityZoneDetails>> GetAvailabilityZonesAsync(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Gets hypervisors.
        /// </summary>
        /// <param name="parameters">Get hypervisors parameters.</param>
        /// <returns>Hypervisors.</returns>
        Task<IEnumerable<HypervisorDetails>> GetHypervisorsAsync(IDictionary<string, string> parameters = null);
    }
}
