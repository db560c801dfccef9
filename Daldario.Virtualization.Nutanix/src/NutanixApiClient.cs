/*
 * Implements the Nutanix client with two REST handlers built from the same address, credentials
 * and logger, one rooted at api/nutanix/v3 and one at api/nutanix/v2.0. Each V3 method passes a
 * list path to the v3 handler's GetPaginatedAsync. Each V2 method passes a resource path to a v2.0
 * helper and returns the collected array. Environment detection reads a response header from a v3
 * versions request.
 */
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Nutanix.Models;
using Daldario.Virtualization.Nutanix.Models.V2;
using VmInfoDtoV2 = Daldario.Viis.Hypervisors.Nutanix.Models.V20.VmInfoDtoV2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Daldario.Virtualization.Nutanix
{
    public class NutanixApiClient : INutanixApiClient
    {
        private readonly IComponentLogger _logger;
        private readonly NutanixRestHandler _restHandlerV3;
        private readonly NutanixRestHandler _restHandlerV2;

        public NutanixApiClient(
            Daldario.Viis.Infrastructures.Model.ServiceAddress address,
            string username,
            string password,
            IComponentLogger parentLogger)
        {
            // The child logger is assigned first because both handlers below receive it.
            _logger = parentLogger.CreateChildLogger(GetType());
            _restHandlerV3 = new NutanixRestHandler(address, username, password, "api/nutanix/v3", _logger);
            _restHandlerV2 = new NutanixRestHandler(address, username, password, "api/nutanix/v2.0", _logger);
            _logger.Debug($"Nutanix API client created for {address}");
        }

        public async Task<NutanixEnvironmentType> DetectEnvironment()
        {
            // Assuming that PrismCentral v3 and PrismElement v3 both support the same /api/nutanix/v3/ endpoint
            using var versionsRequestMessage =
                new HttpRequestMessage(HttpMethod.Get, "versions");
            // The request path is relative to the v3 handler's base path.
            var response = await _restHandlerV3.SendAsync(versionsRequestMessage).ConfigureAwait(false);

            // SingleOrDefault gives null when the header exists with no values and throws if it
            // carries more than one. A missing header also yields null.
            string? nutanixEnvironmentRawType =
                response.Headers.TryGetValues("X-NTNX-ENV", out IEnumerable<string>? entityTypes)
                    ? entityTypes.SingleOrDefault()
                    : null;

            // Matching is case-insensitive, so "PC" lowers to "pc" and maps to PrismCentral. No
            // header fails with a server error, while any other value is logged and treated as
            // PrismElement.
            switch (nutanixEnvironmentRawType?.ToLowerInvariant())
            {
                case "pe":
                    return NutanixEnvironmentType.PrismElement;
                case "pc":
                    return NutanixEnvironmentType.PrismCentral;
                case null:
                    throw new VirtualizationServiceFacadeException(ConnectionError.ServerError);
                default:
                    _logger.Warn($"Unknown Nutanix environment: '{nutanixEnvironmentRawType}'");
                    return NutanixEnvironmentType.PrismElement;
            }
        }

        public async Task<VmInfoDtoV3[]> GetVirtualMachinesV3Async()
        {
            return await _restHandlerV3.GetPaginatedAsync<VmInfoDtoV3>("vms/list").ConfigureAwait(false);
        }

        public async Task<VmInfoDtoV2[]> GetVirtualMachinesV2Async(bool includeVmNicConfig)
        {
            // bool.ToString yields "True" or "False", so true is sent as
            // include_vm_nic_config=True.
            var queryParams = new Dictionary<string, string>
            {
                ["include_vm_nic_config"] = includeVmNicConfig.ToString()
            };

            // VMs use GetPaginatedV2ByOffsetAsync with query parameters, while hosts and clusters
            // use GetPaginatedV2ByPageAsync without any.
            return await _restHandlerV2.GetPaginatedV2ByOffsetAsync<VmInfoDtoV2>(
                "vms",
                queryParams).ConfigureAwait(false);
        }

        public async Task<HostInfoDtoV3[]> GetHostsV3Async()
        {
            return await _restHandlerV3.GetPaginatedAsync<HostInfoDtoV3>("hosts/list").ConfigureAwait(false);
        }

        public async Task<HostInfoDtoV2[]> GetHostsV2Async()
        {
            return await _restHandlerV2.GetPaginatedV2ByPageAsync<HostInfoDtoV2>("hosts").ConfigureAwait(false);
        }

        public async Task<ClusterInfoDtoV3[]> GetClustersV3Async()
        {
            return await _restHandlerV3.GetPaginatedAsync<ClusterInfoDtoV3>("clusters/list").ConfigureAwait(false);
        }

        public async Task<ClusterInfoDtoV2[]> GetClustersV2Async()
        {
            return await _restHandlerV2.GetPaginatedV2ByPageAsync<ClusterInfoDtoV2>("clusters").ConfigureAwait(false);
        }

        /// <summary>
        /// Disposes both handlers, which this client created in its constructor.
        /// </summary>
        public void Dispose()
        {
            _restHandlerV2.Dispose();
            _restHandlerV3.Dispose();
        }
    }
}
