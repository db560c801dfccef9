/*
 * Provides the network service calls: listing networks and security groups, and reading, creating,
 * updating and deleting ports. Each call is wrapped by InvokeAndProcessError. List calls gather
 * pages through GetChunkedListItems and flatten them. DTO results are turned into model objects
 * with ToModel. Paths are resource names relative to the client's base address and have no project
 * Id prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CertificateHelper.Interfaces;
using Daldario.VIIS.Logging;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Dto;
using OpenstackClient.Extensions;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;


namespace OpenstackClient.Client
{
    internal sealed class NeutronServiceClient: ProjectServicesClientBase, INeutronServiceClient
    {
        #region Public Properties

        public ServiceType ServiceType => ServiceType.Neutron;

        #endregion

        #region Constructor

        public NeutronServiceClient(Uri address, string apiVersion, string regionId, string sessionCookie, ProjectDetails projectDetails,
            ICertificateValidator certificateValidator, IOpenstackSettingsProvider settingsProvider, IHttpExtensionsFactory httpExtensionsFactory, IComponentLogger parentLogger) :
            base(address, apiVersion, regionId, sessionCookie, projectDetails, certificateValidator, settingsProvider, httpExtensionsFactory, parentLogger.CreateChildLogger<NeutronServiceClient>())
        {
        }

        #endregion

        #region INeutronServiceClient

        public async Task<IEnumerable<Network>> GetNetworksAsync(IDictionary<string, string> parameters = null)
        {
            var networks = await InvokeAndProcessError(() =>
            {
                return GetChunkedListItems<NetworkListDto>(data => data.Links, HttpClient.BaseAddress, "networks", parameters);
            }).ConfigureAwait(false);

            // Each page's Networks are mapped and concatenated lazily, so a page of 4 networks and
            // a page of 1 give 5 models. The models are converted when the result is enumerated.
            return networks.SelectMany(e =>
                e.Networks.Select(network => network.ToModel()));
        }

        public async Task<IEnumerable<SecurityGroupDetails>> GetSecurityGroupsAsync(IDictionary<string, string> parameters = null)
        {
            var securityGroupList = await InvokeAndProcessError(() =>
            {
                return GetChunkedListItems<SecurityGroupDetailsListDto>(data => data.Links, HttpClient.BaseAddress, "security-groups", parameters);
            }).ConfigureAwait(false);

            // Security groups are handled differently from networks. They are first merged into
            // one list DTO with Links set to null and then converted in a single ToModel call.
            // ToArray fixes the merged array before that conversion.
            return new SecurityGroupDetailsListDto()
            {
                SecurityGroups = securityGroupList.SelectMany(e => e.SecurityGroups).ToArray(),
                Links = null
            }.ToModel();
        }

        public async Task<Port> GetPortAsync(string portUuid, IDictionary<string, string> parameters = null)
        {
            var port = await InvokeAndProcessError(() =>
            {
                return GetAsync<PortDto>($"{"ports"}/{portUuid}", parameters);
            }).ConfigureAwait(false);

            return port.ToModel();
        }

        public async Task<Port> CreatePortAsync(Port port, IDictionary<string, string> parameters = null)
        {
            var response = await InvokeAndProcessError(() =>
            {
                // The port is sent as a DTO, and the returned model comes from the server's
                // response, so values the server fills in appear in the result.
                return PostAsync<PortDto, PortDto>("ports", port.ToDto());
            }).ConfigureAwait(false);

            return response.ToModel();
        }

        public async Task<Port> UpdatePortAsync(string portUuid, Port port, IDictionary<string, string> parameters = null)
        {
            var response = await InvokeAndProcessError(() =>
            {
                // Sends the whole port DTO with PUT to ports/{portUuid}. The id in the path
                // selects the port, and the reply is mapped back the same way as for creation.
                return PutAsync<PortDto, PortDto>($"{"ports"}/{portUuid}", port.ToDto());
            }).ConfigureAwait(false);

            return response.ToModel();
        }

        public async Task DeletePortAsync(string portUuid, IDictionary<string, string> parameters = null)
        {
            await InvokeAndProcessError(() =>
            {
                return DeleteAsync($"{"ports"}/{portUuid}", null);
            }).ConfigureAwait(false);
        }

        #endregion
    }
}
