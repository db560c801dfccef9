using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using CertificateHelper.Interfaces;
using Daldario.VIIS.Logging;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Dto;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;
using OpenstackClient.Extensions;

namespace OpenstackClient.Client
{
    /// <summary>
    /// Compute service client for manage virtual machines (VMs) in Openstack service.
    /// </summary>
    internal sealed class ComputeServiceClient : ProjectServicesClientBase, IComputeServiceClient
    {
        /// <inheritdoc />
        public ServiceType ServiceType => ServiceType.Compute;

        /// <summary>
        /// Initialize Compute service client.
        /// </summary>
        /// <param name="address">OpenStack identity server <see cref="Uri"/>.</param>
        /// <param name="apiVersion">API version for service queries.</param>
        /// <param name="regionId">Region ID.</param>
        /// <param name="sessionCookie">Logon session cookie.</param>
        /// <param name="projectDetails">The project details.</param>
        /// <param name="certificateValidator">Certificate validator.</param>
        /// <param name="settingsProvider">Openstack settings provider.</param>
        /// <param name="httpExtensionsFactory"> <see cref="IHttpExtensionsFactory"/> instance.</param>
        /// <param name="parentLogger">The parent logger.</param>
        public ComputeServiceClient(
            Uri address,
            string apiVersion,
            string regionId,
            string sessionCookie,
            ProjectDetails projectDetails,
            ICertificateValidator certificateValidator,
            IOpenstackSettingsProvider settingsProvider,
            IHttpExtensionsFactory httpExtensionsFactory,
            IComponentLogger parentLogger)
            : base(address, apiVersion, regionId, sessionCookie, projectDetails, certificateValidator, settingsProvider, httpExtensionsFactory, parentLogger.CreateChildLogger(typeof(ComputeServiceClient)))
        {
        }

        /// <inheritdoc />
        /// <remarks>
        ///     Amount of requested information depends of detailed <see cref="parameters"/>.
        ///     See <see href="https://docs.openstack.org/api-ref/compute/?expanded=list-server-groups-detail,list-servers-detailed-detail#list-servers-detailed">official documentation</see> for more info.
        /// </remarks>
        public async Task<IEnumerable<VmDetails>> GetVmsAsync(IDictionary<string, string> parameters = null)
        {
            // Each page of the listing comes back as its own DTO, so listResult holds one
            // VmsDetailsListDto per page. The next page is found through the Links of the previous
            // one.
            var listResult = await InvokeAndProcessError(() => GetChunkedListItems<VmsDetailsListDto>(data => data.Links, HttpClient.BaseAddress, "servers/detail", parameters)).ConfigureAwait(false);

            // Merge lists into process chunked transfers.
            var merged = new VmsDetailsListDto
            {
                Vms = listResult.SelectMany(e => e.Vms).ToArray(),
                Links = null
            };
            // Links is set to null because all pages are already merged here. Pagination links
            // from any single page would not describe the combined list. With two pages of 1000
            // and 250 servers, merged.Vms holds 1250 entries in page order.
            return merged.ToModel();
        }

        /// <inheritdoc />
        public async Task<VmDetails> GetVmAsync(string vmUuid, IDictionary<string, string> parameters = null)
        {
            // vmUuid is placed into the path as given, without escaping, so it must already be a
            // valid path segment.
            var result = await InvokeAndProcessError(() => GetAsync<VmDto>($"servers/{vmUuid}", parameters)).ConfigureAwait(false);
            return result.ToModel();
        }

        /// <inheritdoc />
        /// <remarks>
        ///     Amount of requested information depends of detailed <see cref="parameters"/>.
        ///     See <see href="https://docs.openstack.org/api-ref/compute/?expanded=list-flavors-with-details-detail#list-flavors">official documentation</see> for more info.
        /// </remarks>
        public async Task<IEnumerable<FlavorDetails>> GetFlavorsAsync(IDictionary<string, string> parameters = null)
        {
            // Flavors are paged the same way as servers. The merged result keeps every flavor from
            // every page, with no de-duplication across pages.
            var listResult = await InvokeAndProcessError(() => GetChunkedListItems<FlavorsListDto>(data => data.Links, HttpClient.BaseAddress, "flavors/detail", parameters)).ConfigureAwait(false);

            // Merge lists into process chunked transfers.
            var merged = new FlavorsListDto
            {
                Flavors = listResult.SelectMany(e => e.Flavors).ToArray(),
                Links = null
            };
            // Only this conversion receives SettingsProvider. The other listings convert their
            // DTOs without settings.
            return merged.ToModel(SettingsProvider);
        }

        /// <inheritdoc />
        public async Task DeleteVirtualMachineAsync(string vmId)
        {
            // A null body is passed because the delete request carries no payload. The VM id goes
            // straight into the path.
            await InvokeAndProcessError(() => DeleteAsync($"servers/{vmId}", null)).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task PerformVirtualMachineActionAsync(string vmId, VirtualMachineRequestType requestType)
        {
            // The action DTO is built inside the invoked delegate. A failure while mapping
            // requestType is therefore routed through InvokeAndProcessError like a request
            // failure.
            await InvokeAndProcessError(() =>
            {
                VmActionDto vmActionDto = requestType.ToVmActionDto();
                // Every power action goes to the single servers/{vmId}/action endpoint. The action
                // is told apart only by the body produced from requestType.
                return PostAsync($"servers/{vmId}/action", vmActionDto);
            }).ConfigureAwait(false);
        }

        /// <inheritdoc />
        /// <remarks>
        ///     Amount of requested information depends of detailed <see cref="parameters"/>.
        ///     See <see href="https://docs.openstack.org/api-ref/compute/?expanded=show-rate-and-absolute-limits-detail#show-rate-and-absolute-limits">official documentation</see> for more info.
        /// </remarks>
        public async Task<LimitsDetails> GetLimitsAsync(IDictionary<string, string> parameters = null)
        {
            // Limits come back as one object, not a list, so no page merging is needed.
            var result = await InvokeAndProcessError(() => GetAsync<LimitsDto>("limits", parameters)).ConfigureAwait(false);
            return result.ToModel();
        }

        /// <inheritdoc />
        public async Task<IEnumerable<ServerGroupDetails>> GetServerGroupsAsync(IDictionary<string, string> parameters = null)
        {
            // Chunked transfer is possible, thereby let process such logic.
            var listResult = await InvokeAndProcessError(() => GetChunkedListItems<ServerGroupDetailsListDto>(data => data.Links, HttpClient.BaseAddress, "os-server-groups", parameters)).ConfigureAwait(false);

            // Merge lists into process chunked transfers.
            var merged = new ServerGroupDetailsListDto()
            {
                ServerGroups = listResult.SelectMany(e => e.ServerGroups).ToArray(),
                Links = null
            };
            return merged.ToModel();
        }

        /// <inheritdoc />
        /// <remarks>
        ///     Amount of requested information depends of detailed <see cref="parameters"/>.
        ///     See <see href="https://docs.openstack.org/api-ref/compute/?expanded=list-availability-zones-detail#list-availability-zones">official documentation</see> for more info.
        /// </remarks>
        public async Task<IEnumerable<AvailabilityZoneDetails>> GetAvailabilityZonesAsync(IDictionary<string, string> parameters = null)
        {
            // Availability zones are read in a single request. Unlike servers, flavors and server
            // groups, no page links are followed here.
            var result = await InvokeAndProcessError(() => GetAsync<AvailabilityZoneDetailsListDto>("os-availability-zone", parameters)).ConfigureAwait(false);
            return result.ToModel();
        }

        /// <inheritdoc />
        public async Task<IEnumerable<PortInterface>> GetPortInterfacesAsync(string vmUuid, IDictionary<string, string> parameters = null)
        {
            // Interfaces are read in a single request, so only the entries of the first response
            // are returned.
            var result = await InvokeAndProcessError(() => GetAsync<PortInterfaceDetailsListDto>($"servers/{vmUuid}/os-interface", parameters)).ConfigureAwait(false);
            return result.ToModel();
        }

        /// <inheritdoc />
        public async Task<PortInterface> CreatePortInterfaceAsync(string vmUuid, PortInterface portInterface)
        {
            // The request and response both use PortInterfaceDto. The returned model reflects what
            // the service sent back, not the portInterface that was passed in.
            var result = await InvokeAndProcessError(() => PostAsync<PortInterfaceDto, PortInterfaceDto>($"servers/{vmUuid}/os-interface", portInterface.ToDto())).ConfigureAwait(false);
            return result.ToModel();
        }

        /// <inheritdoc />
        public async Task DeletePortInterfaceAsync(string vmUuid, string portId)
        {
            // Both ids go into the path, so portId must identify an interface attached to this
            // vmUuid.
            await InvokeAndProcessError(() => DeleteAsync($"servers/{vmUuid}/os-interface/{portId}", null)).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<VmDetails> CreateVirtualMachineAsync(VmDetails vm)
        {
            // The request body is a CreateVmDto, while the response is read as a VmDto. Fields of
            // the returned VmDetails therefore come from the service's reply.
            var result = await InvokeAndProcessError(() => PostAsync<CreateVmDto, VmDto>($"servers", vm.ToDto())).ConfigureAwait(false);
            return result.ToModel();
        }

        /// <inheritdoc />
        public async Task<IEnumerable<HypervisorDetails>> GetHypervisorsAsync(IDictionary<string, string> parameters = null)
        {
            // Hypervisors use the detail listing in a single request, without following page
            // links.
            var result = await InvokeAndProcessError(() => GetAsync<HypervisorsDetailsListDto>($"os-hypervisors/detail", parameters)).ConfigureAwait(false);
            return result.ToModel();
        }
    }
}
