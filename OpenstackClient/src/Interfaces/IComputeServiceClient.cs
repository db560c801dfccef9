/*
 * Defines the compute client: servers, flavors, limits, server groups, availability zones,
 * hypervisors and the port interfaces of each server. Query methods take an optional parameters
 * dictionary, while create, delete and action methods take only their identifiers or bodies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using OpenstackClient.Model;

namespace OpenstackClient.Interfaces
{
    internal interface IComputeServiceClient : IServiceClient
    {
        Task<IEnumerable<VmDetails>> GetVmsAsync(IDictionary<string, string> parameters = null);

        Task<VmDetails> GetVmAsync(string vmUuid, IDictionary<string, string> parameters = null);

        Task<IEnumerable<FlavorDetails>> GetFlavorsAsync(IDictionary<string, string> parameters = null);

        Task DeleteVirtualMachineAsync(string vmId);

        /// <summary>
        /// Which action runs is chosen by the VirtualMachineRequestType value, not by separate
        /// methods.
        /// </summary>
        Task PerformVirtualMachineActionAsync(string vmId, VirtualMachineRequestType requestType);

        Task<LimitsDetails> GetLimitsAsync(IDictionary<string, string> parameters = null);

        Task<IEnumerable<ServerGroupDetails>> GetServerGroupsAsync(IDictionary<string, string> parameters = null);

        Task<IEnumerable<AvailabilityZoneDetails>> GetAvailabilityZonesAsync(IDictionary<string, string> parameters = null);

        /// <summary>
        /// Port interfaces are always addressed through the server's UUID; deleting one also needs
        /// the port id.
        /// </summary>
        Task<IEnumerable<PortInterface>> GetPortInterfacesAsync(string vmUuid, IDictionary<string, string> parameters = null);

        Task<PortInterface> CreatePortInterfaceAsync(string vmUuid, PortInterface portInterface);

        Task DeletePortInterfaceAsync(string vmUuid, string portId);

        /// <summary>
        /// Takes a VmDetails description and returns a VmDetails result.
        /// </summary>
        Task<VmDetails> CreateVirtualMachineAsync(VmDetails vm);

        Task<IEnumerable<HypervisorDetails>> GetHypervisorsAsync(IDictionary<string, string> parameters = null);
    }
}
