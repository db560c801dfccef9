/*
 * Wraps a REST handler for a FusionCompute management server and reads sites, hosts and VMs from
 * it. CreateAsync queries the offered API versions, sets the chosen one on the handler and only
 * then builds the client, so every later request uses that version. List calls go through
 * GetAllAsync, which pages until done, while single-object calls fetch one URN directly.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.FusionCompute;
using Daldario.Viis.Hypervisors.FusionCompute.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Huawei.Dto;
using Daldario.Virtualization.Huawei.Dto.Urn;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization.Huawei
{
    /// <summary>
    /// Reads sites, hosts and VMs of a management server into this part's DTOs, through the REST
    /// handler and session login of the hypervisor layer's FusionCompute client.
    /// </summary>
    public sealed class FcApiClient : IFcApiClient
    {
        private const int EntitiesPerPage = 100;

        /// <summary>
        /// Defaults to CreateAsync; as a writable static, replacing it changes how every later
        /// client in the process is built.
        /// </summary>
        internal static Func<ServiceAddress, string, string, IComponentLogger, Task<IFcApiClient>> ClientFactory = CreateAsync;

        private readonly IFcRestHandler _restHandler;
        private readonly string _apiVersion;

        private FcApiClient(IFcRestHandler restHandler, string apiVersion)
        {
            _restHandler = restHandler;
            _apiVersion = apiVersion;
        }

        /// <summary>
        /// Logs in, then works with the highest "v" version the server offers (the lowest other one
        /// when none starts with "v").
        /// </summary>
        private static async Task<IFcApiClient> CreateAsync(ServiceAddress address, string username, string password, IComponentLogger logger)
        {
            var restHandler = new FcRestHandler(address, new CredentialSettings(null, username, password), logger);
            // Any failure in the version query or the version choice disposes the new handler
            // before rethrowing, so only a returned client owns it.
            try
            {
                var versions = (await restHandler.GetAsync<VersionListResultDto>("versions").ConfigureAwait(false)).Items!
                    .Select(x => x.Version)
                    .ToArray();
                // Example: from v6.3, v8.0 and 1.0 it picks v8.0, and with only 1.0 and 2.0 it
                // picks 1.0. First throws when the list is empty.
                var apiVersion = versions.Where(x => x.StartsWith('v')).OrderByDescending(x => x.Substring(1)).FirstOrDefault()
                                 ?? versions.OrderBy(x => x).First();
                restHandler.SetApiVersion(apiVersion);
                return new FcApiClient(restHandler, apiVersion);
            }
            catch
            {
                restHandler.Dispose();
                throw;
            }
        }

        public Task<SiteInfoDto[]> GetSitesAsync() => GetAllAsync<SiteInfoDto, SiteListResultDto>("sites");

        public Task<VmInfoDto[]> GetVirtualMachinesAsync(SiteUrn siteUrn, HostUrn hostUrn) =>
            GetAllAsync<VmInfoDto, VmInfoListResultDto>(siteUrn.ToSubResourceUri("vms"), new Dictionary<string, string> { ["scope"] = hostUrn.AsString });

        public Task<VmInfoDto> GetVirtualMachineAsync(VmUrn vmUrn) => _restHandler.GetAsync<VmInfoDto>(vmUrn.ToObjectUri());

        public Task<HostInfoDto[]> GetHostsAsync(SiteUrn siteUrn) => GetAllAsync<HostInfoDto, HostListResultDto>(siteUrn.ToSubResourceUri("hosts"));

        public Task<HostInfoDto> GetHostAsync(HostUrn hostUrn) => _restHandler.GetAsync<HostInfoDto>(hostUrn.ToObjectUri());

        public string GetApiVersion() => _apiVersion;

        /// <summary>
        /// Disposes the handler only when it implements IDisposable.
        /// </summary>
        public void Dispose() => (_restHandler as IDisposable)?.Dispose();

        /// <summary>
        /// Pages by offset and limit until the reported total is reached or a page comes back empty.
        /// </summary>
        private async Task<TItem[]> GetAllAsync<TItem, TResult>(string requestUri, Dictionary<string, string>? parameters = null)
            where TResult : ResultDtoBase<TItem>
        {
            // When the caller passes a dictionary, that same dictionary is used, so offset and
            // limit are written into it.
            var query = parameters ?? new Dictionary<string, string>();
            var result = new List<TItem>();
            while (true)
            {
                // The offset is the count gathered so far: with a total of 250, requests use
                // offsets 0, 100 and 200, and the loop stops once 250 items are held.
                query["offset"] = result.Count.ToString();
                query["limit"] = EntitiesPerPage.ToString();
                var page = await _restHandler.GetAsync<TResult>(requestUri, query).ConfigureAwait(false);
                if (page.Items == null || page.Items.Length == 0)
                    break;

                result.AddRange(page.Items);
                // Without a total, the count is compared with itself, so paging ends after the
                // first non-empty page.
                if (result.Count >= (page.Total ?? result.Count))
                    break;
            }

            return result.ToArray();
        }
    }
}
