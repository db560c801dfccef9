/*
 * Opens one connection to a Prism Element and exposes its hosts. Connect builds the API client,
 * checks the environment type, reads the host list, and only then stores the client, so
 * IsConnected turns true only after every step has succeeded. Each NutanixHost holds that same
 * client, so Disconnect disposes the client and empties the host list together. Dispose is
 * Disconnect, and a second call finds a null client and only clears the fields again.
 */
using System.Net;
using System.Security.Authentication;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.Nutanix.Interfaces;
using Daldario.Viis.Hypervisors.Nutanix.NutanixVirtualMachineHypervisor;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Nutanix;

/// <summary>
/// Connection to a cluster's Prism Element: offers every host of the cluster as a managed host.
/// </summary>
public sealed class NutanixSession : HypervisorBase
{
    private readonly VirtualInfrastructureConnectionSettings _connectionSettings;
    private readonly ISshClientFactory _sshClientFactory;
    private readonly IComponentLogger _logger;
    private INutanixApiClient? _apiClient;
    private IReadOnlyList<NutanixHost> _hosts = Array.Empty<NutanixHost>();

    public NutanixSession(VirtualInfrastructureConnectionSettings connectionSettings, ISshClientFactory sshClientFactory,
        IComponentLogger parentComponentLogger)
    {
        _connectionSettings = connectionSettings;
        _sshClientFactory = sshClientFactory;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    /// <summary>
    /// The session root has a fixed Id rather than one taken from the cluster.
    /// </summary>
    public override string Id => "__SessionRoot";

    public override string Name => _connectionSettings.Address.AsString;

    public override HypervisorType HypervisorType => HypervisorType.Nutanix;

    public override bool IsConnected => _apiClient != null;

    public override IEnumerable<IVirtualInfrastructureEx> ManagedHosts => _hosts;

    /// <summary>
    /// Only a single cluster's console serves the v2.0 calls the hosts rely on.
    /// </summary>
    public override void Connect()
    {
        var apiClient = new NutanixApiClient(_connectionSettings.Address, _connectionSettings.CredentialSettings, _logger);
        try
        {
            if (apiClient.DetectEnvironment().GetResult() != NutanixEnvironmentType.PrismElement)
                throw new DiagnosticsException(ProblemCodes.RemoteHypervisorApiTypeIsNotSupported);

            _hosts = apiClient.GetHostsV2Async().GetResult()
                .Select(x => new NutanixHost(apiClient, x, _sshClientFactory, _logger))
                .ToArray();
            // Stored only after the hosts have loaded, so a failure above never leaves this new
            // client in the session.
            _apiClient = apiClient;
        }
        catch (Exception ex)
        {
            // The new client is disposed on every failure before the error is translated.
            apiClient.Dispose();
            // HTTP failures map to diagnostics codes: 401 to invalid credentials, 403 to missing
            // root privileges, a TLS authentication failure to an untrusted certificate, and any
            // other HTTP failure to an unreachable host. The status-code arms must stay ahead of
            // the bare HttpRequestException arm, which would match them all. Non-HTTP exceptions,
            // including the unsupported-environment one, pass through as they are.
            throw ex switch
            {
                HttpRequestException { StatusCode: HttpStatusCode.Unauthorized } =>
                    new DiagnosticsException(ProblemCodes.InvalidCredentials, RecommendationCodes.CheckHypervisorConnectionCredentials, ex),
                HttpRequestException { StatusCode: HttpStatusCode.Forbidden } =>
                    new DiagnosticsException(ProblemCodes.NoRootPrivilegesOnServerHypervisor, RecommendationCodes.UsePrivilegedAccount, ex),
                HttpRequestException { InnerException: AuthenticationException } => new DiagnosticsException(ProblemCodes.CertificateIsNotTrusted, ex),
                HttpRequestException => new DiagnosticsException(ProblemCodes.HostUnreachable, RecommendationCodes.CheckServerConnection, ex),
                _ => ex
            };
        }
    }

    public override void Disconnect()
    {
        _apiClient?.Dispose();
        _apiClient = null;
        _hosts = Array.Empty<NutanixHost>();
    }

    public override void Dispose() => Disconnect();
}
