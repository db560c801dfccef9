/*
 * Implements IVmsApiClient over a VmsRestHandler, mapping each call to a REST resource and its
 * envelope type. Instances come only from ClientFactory, which builds the client and logs in
 * before handing it out, so callers receive an already authorized client. The handler belongs to
 * the client and is disposed with it.
 */
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Virtuozzo.Extensions;
using Daldario.Virtualization.Virtuozzo.Models;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Daldario.Virtualization.Virtuozzo
{
    public class VmsApiClient : IVmsApiClient
    {
        /// <summary>
        /// Assignable, so code in the same assembly can swap in another factory; the default awaits
        /// AuthorizeAsync, so a login failure faults the returned task and no client is handed out.
        /// </summary>
        internal static Func<ServiceAddress, string, string, IComponentLogger, Task<IVmsApiClient>> ClientFactory =
            async (address, username, password, logger) =>
            {
                var vmsClient = new VmsApiClient(address, username, password, logger);

                await vmsClient._restHandler.AuthorizeAsync()
                    .ConfigureAwait(continueOnCapturedContext: false);

                return vmsClient;
            };

        private readonly VmsRestHandler _restHandler;

        /// <summary>
        /// Private, so every instance is created through ClientFactory.
        /// </summary>
        private VmsApiClient(
            ServiceAddress address,
            string username,
            string password,
            IComponentLogger parentLogger)
        {
            _restHandler = new VmsRestHandler(address, username, password, parentLogger);
        }

        public Task<NodeInfoDto[]> GetNodesAsync()
        {
            return _restHandler.GetPaginatedAsync<NodeInfoDto, NodeListResultDto>("node");
        }

        public Task<ClusterDto[]> GetClustersAsync()
        {
            return _restHandler.GetPaginatedAsync<ClusterDto, ClusterListResultDto>("cluster");
        }

        public Task<VmInfoDto[]> GetVirtualMachinesAsync()
        {
            // The dictionary is created fresh on each call because paging adds page and limit keys
            // to it; virt_type=VM is sent with every page request.
            var parameters = new Dictionary<string, string>
            {
                { "virt_type", "VM" },
            };

            return _restHandler.GetPaginatedAsync<VmInfoDto, VmListResultDto>("vm", parameters);
        }

        public Task<VersionDto> GetVersionAsync()
        {
            // A rooted path: resolved against the base address it becomes /api/version, outside
            // the api/0/ prefix used by the other calls.
            return _restHandler.GetSingularAsync<VersionDto, VersionResultDto>("/api/version");
        }

        public void Dispose()
        {
            _restHandler.Dispose();
        }
    }
}
