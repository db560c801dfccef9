/*
 * Presents one FusionCompute host as a hypervisor, reading its lists and state live from the REST
 * API through the API client it was given. Calls are scoped by the host's site URN and host URN.
 * Nothing is cached: every read of state, disks, networks, machines or free memory makes fresh
 * blocking API calls, so repeated reads repeat the requests. Machine wrappers and deployment
 * tokens get this host and the same client. The connection methods do nothing, because the client
 * is opened and disposed outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.FusionCompute.Deployment;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    /// <summary>
    /// One host of a site. It shares the session's API client and is connected as long as the
    /// session is; every listing asks the API again.
    /// </summary>
    public sealed class FcHost : HypervisorBase, IHypervisor
    {
        private readonly FcApiClient _apiClient;
        private readonly HostInfoDto _hostInfo;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly IConfigDataProvider _configDataProvider;
        private readonly IComponentLogger _logger;

        public FcHost(FcApiClient apiClient, SiteUrn siteUrn, HostInfoDto hostInfo, ISshClientFactory sshClientFactory,
            IConfigDataProvider configDataProvider, IComponentLogger parentComponentLogger)
        {
            _apiClient = apiClient;
            _hostInfo = hostInfo;
            _sshClientFactory = sshClientFactory;
            _configDataProvider = configDataProvider;
            // The host UUID tags the logger, so messages from several hosts can be told apart.
            _logger = parentComponentLogger.CreateChildLogger(typeof(FcHost), hostInfo.Uuid);
            SiteUrn = siteUrn;
            // API calls address the host by this URN, not by the UUID used as Id.
            Urn = hostInfo.Urn!;
        }

        public override string Id => _hostInfo.Uuid!;

        /// <summary>
        /// Falls back to the IP address when the platform gives no name.
        /// </summary>
        public override string Name => _hostInfo.Name ?? _hostInfo.Ip!;

        public override HypervisorType HypervisorType => HypervisorType.Fc;

        /// <summary>
        /// Always true; connectivity follows the shared client, which this class never opens or
        /// closes.
        /// </summary>
        public override bool IsConnected => true;

        public SiteUrn SiteUrn { get; }

        public HostUrn Urn { get; }

        public HypervisorState HypervisorState
        {
            get
            {
                // Fetched fresh on each read. Maintenance is checked before status, so a host in
                // maintenance is reported as such whatever its status says.
                var hostInfo = _apiClient.GetHostAsync(Urn).GetResult();
                if (hostInfo.IsMaintaining)
                    return HypervisorState.Maintenance;

                // Any status other than "normal", null included, reads as Stopped.
                return hostInfo.Status == "normal" ? HypervisorState.Running : HypervisorState.Stopped;
            }
        }

        /// <summary>
        /// Each datastore of this host within its site becomes a virtual disk.
        /// </summary>
        public IList<IVirtualDisk> Disks => _apiClient.GetDatastoresAsync(SiteUrn, Urn).GetResult()
            .Select(x => (IVirtualDisk)new FcVirtualDisk(x))
            .ToList();

        /// <summary>
        /// The port groups of every distributed switch the host is on.
        /// </summary>
        public IList<IVirtualNetwork> Networks => _apiClient.GetDvSwitchesAsync(SiteUrn, Urn).GetResult()
            .SelectMany(x => _apiClient.GetPortGroupsAsync(x.Urn!).GetResult())
            .Select(x => (IVirtualNetwork)new FcVirtualNetwork(x))
            .ToList();

        /// <summary>
        /// Each machine wrapper gets the shared client and this host, so it can make its own API
        /// calls.
        /// </summary>
        public IList<IVirtualMachine> Machines => _apiClient.GetVirtualMachinesAsync(SiteUrn, Urn).GetResult()
            .Select(x => (IVirtualMachine)new FcVirtualMachine(_apiClient, this, x, _logger))
            .ToList();

        /// <summary>
        /// Total less used memory, in bytes.
        /// </summary>
        public long AvailablePhysicalMemory
        {
            get
            {
                var memory = _apiClient.GetHostStatisticsAsync(_hostInfo).GetResult().MemResource;
                // Missing figures count as 0. For example, 8192 MB total and 3072 MB used give
                // 5120 MB, which is 5120 × 1024 × 1024 = 5,368,709,120 bytes.
                return ((memory?.TotalSizeMb ?? 0) - (memory?.RealtimeUsedSizeMb ?? 0)) * 1024L * 1024;
            }
        }

        /// <summary>
        /// The cast means only FcVirtualMachine instances are accepted; any other IVirtualMachine
        /// throws InvalidCastException.
        /// </summary>
        public IJob DeleteVirtualMachine(IVirtualMachine virtualMachine) => ((FcVirtualMachine)virtualMachine).Delete();

        public IDeploymentToken CreateDeploymentToken() =>
            new FcDeploymentToken(this, _apiClient, _sshClientFactory, _configDataProvider, _logger);

        /// <summary>
        /// Connect and Disconnect are deliberately empty, because the creator of this host, such as
        /// FcSession, owns the client's lifetime.
        /// </summary>
        public override void Connect()
        {
        }

        public override void Disconnect()
        {
        }

        public override void Dispose()
        {
        }
    }
}
