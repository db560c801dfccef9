/*
 * Defines the Neutron client: list networks and security groups, and get, create, update and
 * delete ports by UUID, each with optional parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using OpenstackClient.Model;

namespace OpenstackClient.Interfaces
{
    internal interface INeutronServiceClient : IServiceClient
    {
        Task<IEnumerable<Network>> GetNetworksAsync(IDictionary<string, string> parameters = null);

        Task<IEnumerable<SecurityGroupDetails>> GetSecurityGroupsAsync(IDictionary<string, string> parameters = null);

        Task<Port> GetPortAsync(string portUuid, IDictionary<string, string> parameters = null);

        Task<Port> CreatePortAsync(Port port, IDictionary<string, string> parameters = null);

        /// <summary>
        /// The port UUID is passed apart from the Port body.
        /// </summary>
        Task<Port> UpdatePortAsync(string portUuid, Port port, IDictionary<string, string> parameters = null);

        Task DeletePortAsync(string portUuid, IDictionary<string, string> parameters = null);
    }
}
