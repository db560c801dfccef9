/*
 * Logs in to a management server and exposes every host of every site as an FcHost, all sharing
 * one API client. Connect builds the client, lists the sites and then each site's hosts, and only
 * then stores the client, so IsConnected stays false if any step throws. Platform and HTTP errors
 * are translated into diagnostics exceptions with problem and recommendation codes. Disconnect and
 * Dispose both dispose the client and empty the host list; a second call finds no client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using Configuration;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    /// <summary>
    /// Connection to a management server: logs in, then offers every host of every site as a
    /// managed host.
    /// </summary>
    public sealed class FcSession : HypervisorBase
    {
        private readonly VirtualInfrastructureConnectionSettings _connectionSettings;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly IConfigDataProvider _configDataProvider;
        private readonly IComponentLogger _logger;
        private FcApiClient? _apiClient;
        /// <summary>
        /// Empty until Connect succeeds and again after Disconnect, so ManagedHosts never yields
        /// null.
        /// </summary>
        private IReadOnlyList<FcHost> _hosts = Array.Empty<FcHost>();

        public FcSession(VirtualInfrastructureConnectionSettings connectionSettings, ISshClientFactory sshClientFactory,
            IConfigDataProvider configDataProvider, IComponentLogger parentComponentLogger)
        {
            _connectionSettings = connectionSettings;
            _sshClientFactory = sshClientFactory;
            _configDataProvider = configDataProvider;
            _logger = parentComponentLogger.CreateChildLogger(typeof(FcSession));
        }

        public override string Id => "__SessionRoot";

        public override string Name => _connectionSettings.Address.AsString;

        public override HypervisorType HypervisorType => HypervisorType.Fc;

        public override bool IsConnected => _apiClient != null;

        public override IEnumerable<IVirtualInfrastructureEx> ManagedHosts => _hosts;

        public override void Connect()
        {
            try
            {
                var apiClient = FcApiClient.CreateAsync(_connectionSettings.Address, _connectionSettings.CredentialSettings, _logger).GetResult();
                // ToArray runs all site and host requests here, inside the try, so their failures
                // are translated below instead of surfacing during later enumeration.
                _hosts = apiClient.GetSitesAsync().GetResult()
                    .SelectMany(site => apiClient.GetHostsAsync(site.Urn!).GetResult()
                        .Select(host => new FcHost(apiClient, site.Urn!, host, _sshClientFactory, _configDataProvider, _logger)))
                    .ToArray();
                // Assigned last, so IsConnected turns true only after the host list is built.
                _apiClient = apiClient;
            }
            catch (FcException ex) when (ex.Code is KnownErrorCodes.InvalidCredentials or KnownErrorCodes.AccountIsLocked)
            {
                // A wrong password and a locked account are both reported as invalid credentials.
                throw new DiagnosticsException(ProblemCodes.InvalidCredentials, RecommendationCodes.CheckHypervisorConnectionCredentials, ex);
            }
            catch (FcException ex) when (ex.Code == KnownErrorCodes.InsufficientPermissions)
            {
                // A permissions error is reported as lacking a privileged account.
                throw new DiagnosticsException(ProblemCodes.NoRootPrivilegesOnServerHypervisor, RecommendationCodes.UsePrivilegedAccount, ex);
            }
            catch (HttpRequestException ex) when (ex.InnerException is AuthenticationException)
            {
                // A TLS authentication failure inside the request is reported as an untrusted
                // certificate. This filter must come before the general HttpRequestException
                // catch, which would otherwise take it.
                throw new DiagnosticsException(ProblemCodes.CertificateIsNotTrusted, ex);
            }
            catch (HttpRequestException ex)
            {
                // Any other HTTP failure counts as an unreachable host.
                throw new DiagnosticsException(ProblemCodes.HostUnreachable, RecommendationCodes.CheckServerConnection, ex);
            }
        }

        public override void Disconnect()
        {
            _apiClient?.Dispose();
            _apiClient = null;
            _hosts = Array.Empty<FcHost>();
        }

        public override void Dispose() => Disconnect();
    }
}
