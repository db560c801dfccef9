/*
 * Holds a VmsApiClient only while connected. Connect builds a new client and logs in, and the
 * client is kept only if the login and the version read both succeed. Disconnect and Dispose drop
 * the client, and IsConnected reports whether one is held. ManagedHosts needs a prior Connect, and
 * it wraps each listed node in a VmsHost that shares this session's client.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Virtuozzo
{
    /// <summary>
    /// A connection to the management service of a Virtuozzo infrastructure; its nodes are the
    /// managed hosts.
    /// </summary>
    public sealed class VmsSession : IVirtualInfrastructureEx
    {
        private readonly VirtualInfrastructureConnectionSettings _connectionSettings;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly IComponentLogger _logger;
        /// <summary>
        /// Null means not connected.
        /// </summary>
        private VmsApiClient? _vmsClient;

        public VmsSession(VirtualInfrastructureConnectionSettings connectionSettings, ISshClientFactory sshClientFactory, IComponentLogger parentComponentLogger)
        {
            _connectionSettings = connectionSettings;
            _sshClientFactory = sshClientFactory;
            _logger = parentComponentLogger.CreateChildLogger(GetType(), connectionSettings.Address.AsString);
            Name = connectionSettings.Address.AsString;
        }

        /// <summary>
        /// A fixed Id, the same for every session.
        /// </summary>
        public string Id => "__SessionRoot";

        public string Name { get; }

        public HypervisorType HypervisorType => _connectionSettings.Type;

        public bool IsConnected => _vmsClient != null;

        public IEnumerable<IVirtualInfrastructureEx> ManagedHosts
        {
            get
            {
                // Fails before any request is sent when Connect has not succeeded.
                var vmsClient = _vmsClient ?? throw new DiagnosticsException(ProblemCodes.ServerConnectionIsNotEstablished);
                return vmsClient.GetNodesAsync().GetResult()
                    .Select(node => new VmsHost(vmsClient, node, HypervisorType, _sshClientFactory, _logger))
                    .ToList();
            }
        }

        /// <summary>
        /// Logs in; a refused login throws the service's error.
        /// </summary>
        public void Connect()
        {
            var vmsClient = new VmsApiClient(
                _connectionSettings.Address,
                _connectionSettings.CredentialSettings.UserName,
                _connectionSettings.CredentialSettings.Password,
                _logger);
            // On any failure the new client is disposed and the exception rethrown, so the session
            // keeps whatever state it had before.
            try
            {
                vmsClient.AuthorizeAsync().GetResult();
                var version = vmsClient.GetVersionAsync().GetResult();
                _logger.Info($"Connected to the management service {version.Release}/{version.Build}");
            }
            catch
            {
                vmsClient.Dispose();
                throw;
            }

            // Assigned only after success, so IsConnected never reports a client that failed to
            // log in.
            _vmsClient = vmsClient;
        }

        public void Disconnect()
        {
            // Calling this again, or before Connect, does nothing, because the client is null by
            // then.
            _vmsClient?.Dispose();
            _vmsClient = null;
        }

        public void Dispose() => Disconnect();
    }
}
