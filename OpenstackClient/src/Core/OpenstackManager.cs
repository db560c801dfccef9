/*
 * Keeps one Openstack session: Connect chooses a Keystone API version, logs in, lists the user's
 * projects and builds a client for each, then publishes the Keystone client, the project list and
 * the client map together under one lock. Readers take the same lock, so they see either the whole
 * old set or the whole new one. When the period is positive, a timer then runs CheckConnection,
 * which lets the Keystone client renew the session and passes its cookie to each project client.
 * Disconnect stops the timer and disposes every client; Dispose just calls it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CertificateHelper.Interfaces;
using Daldario.VIIS.Logging;
using OpenstackClient.Client;
using OpenstackClient.Client.Factories;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Exceptions;
using OpenstackClient.Interfaces;
using OpenstackClient.Interfaces.Exceptions;
using OpenstackClient.Model;

namespace OpenstackClient.Core
{
    /// <summary>
    /// Openstack client: logs in to Keystone, opens one project client per project of the user and
    /// keeps the session alive by checking the token every ConnectionStatusPeriod.
    /// </summary>
    public sealed class OpenstackManager : IOpenstackClient
    {
        /// <summary>
        /// Passed to the Keystone client and to each project client that is not a domain.
        /// </summary>
        private readonly IEnumerable<ServiceType> _servicesToConnect;
        private readonly ICertificateValidator _certificateValidator;
        private readonly IOpenstackSettingsProvider _settingsProvider;
        /// <summary>
        /// One factory instance shared by the version selector, the Keystone client and every
        /// project client.
        /// </summary>
        private readonly IHttpExtensionsFactory _httpExtensionsFactory = new HttpExtensionsFactory();
        private readonly IComponentLogger _logger;
        /// <summary>
        /// Guards _keystoneClient, _projects and _projectClients, which Connect and Disconnect
        /// replace together.
        /// </summary>
        private readonly object _lock = new object();

        private IKeystoneServiceClient _keystoneClient;
        /// <summary>
        /// Starts empty rather than null, so the getters return empty results before Connect.
        /// </summary>
        private ProjectDetails[] _projects = Array.Empty<ProjectDetails>();
        private Dictionary<string, IProjectClientEx> _projectClients = new Dictionary<string, IProjectClientEx>();
        private Timer _connectionCheckTimer;

        public OpenstackManager(IEnumerable<ServiceType> servicesToConnect, ICertificateValidator certificateValidator,
            IOpenstackSettingsProvider settingsProvider, IComponentLogger parentLogger)
        {
            _servicesToConnect = servicesToConnect;
            _certificateValidator = certificateValidator;
            _settingsProvider = settingsProvider;
            _logger = parentLogger.CreateChildLogger(typeof(OpenstackManager));
        }

        /// <summary>
        /// The Keystone state wins when it is not Connected or when every service is Connected;
        /// otherwise the first service that is not Connected is reported. Example: Keystone
        /// Connected with services [Connected, Disconnected] gives the second service's state,
        /// reason, message and error. The full service list is attached in both cases.
        /// </summary>
        public ConnectionStatusInfo ConnectionStatus
        {
            get
            {
                lock (_lock)
                {
                    // No Keystone client means Connect has not succeeded or Disconnect has run; no
                    // service list is attached in that case.
                    if (_keystoneClient == null)
                        return new ConnectionStatusInfo(ConnectionState.Disconnected, ConnectionStateReason.Disconnected);

                    var keystoneStatus = _keystoneClient.ConnectionStatus;
                    var services = _projectClients.Values.SelectMany(e => e.ConnectionStatus.ServicesConnectionStatuses).ToList();
                    var failed = services.FirstOrDefault(e => e.ConnectionState != ConnectionState.Connected);
                    var status = keystoneStatus.ConnectionState != ConnectionState.Connected || failed == null
                        ? new ConnectionStatusInfo(keystoneStatus.ConnectionState, keystoneStatus.ConnectionStateReason,
                            keystoneStatus.Message, keystoneStatus.LastError)
                        : new ConnectionStatusInfo(failed.ConnectionState, failed.ConnectionStateReason, failed.Message, failed.LastError);
                    status.ServicesConnectionStatuses = services;
                    return status;
                }
            }
        }

        public void Connect(string address, string regionId, string domain, string login, string password)
        {
            var uri = new Uri(address);
            // Blocks the calling thread on the async version lookup.
            var version = new KeystoneVersionSelector(_settingsProvider, _httpExtensionsFactory, _logger)
                .GetCurrentApiVersionAsync(uri).GetAwaiter().GetResult();
            // A null version means the server lists no version that the selector accepts.
            if (version == null)
                throw new OpenstackUnsupportedKeystoneApiVersionException($"No supported Keystone API version on {address}");

            // The API path is the path of the version's self link, e.g. "v3".
            var apiVersion = new UriBuilder(version.SelfServiceLink.Address).Path.Trim('/');
            var keystoneClient = new KeystoneServiceClient(uri, apiVersion, regionId, _servicesToConnect, _settingsProvider,
                _httpExtensionsFactory, _logger);
            // Built locally and published only after every step succeeds, so a failure leaves the
            // manager's previous state as it was.
            var projectClients = new Dictionary<string, IProjectClientEx>();
            try
            {
                keystoneClient.Connect(login, password, domain);
                // A null project list counts as no projects.
                var projects = keystoneClient.GetProjectsAsync().GetAwaiter().GetResult() ?? Array.Empty<ProjectDetails>();
                foreach (var project in projects)
                {
                    // A project that fails is logged and skipped; it stays in _projects but has no
                    // client, so GetProjectClient throws not-found for it.
                    try
                    {
                        // Every project client starts with the session cookie from this login; a
                        // repeated project id keeps the later client.
                        projectClients[project.Id] = CreateProjectClient(uri, apiVersion, regionId, keystoneClient.SessionCookie, project);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(e, $"Failed to connect project '{project}'");
                    }
                }

                lock (_lock)
                {
                    _keystoneClient = keystoneClient;
                    _projects = projects;
                    _projectClients = projectClients;
                }
            }
            catch
            {
                // Any failure before publishing disposes the clients built so far and the Keystone
                // client, then rethrows the original exception.
                foreach (var projectClient in projectClients.Values)
                    projectClient.Dispose();
                keystoneClient.Dispose();
                throw;
            }

            // A zero or negative period leaves the check off; otherwise the first check runs one
            // period after Connect returns.
            if (_settingsProvider.ConnectionStatusPeriod > TimeSpan.Zero)
                _connectionCheckTimer = new Timer(_ => CheckConnection(), null, _settingsProvider.ConnectionStatusPeriod,
                    _settingsProvider.ConnectionStatusPeriod);
        }

        /// <summary>
        /// Calling it again finds no timer, no clients and a null Keystone client, so nothing more
        /// happens.
        /// </summary>
        public Task Disconnect()
        {
            // The timer is stopped first so no new check starts during teardown; Timer.Dispose()
            // does not wait for a check that is already running.
            _connectionCheckTimer?.Dispose();
            _connectionCheckTimer = null;
            lock (_lock)
            {
                foreach (var projectClient in _projectClients.Values)
                    projectClient.Dispose();
                _projectClients = new Dictionary<string, IProjectClientEx>();
                _projects = Array.Empty<ProjectDetails>();
                _keystoneClient?.Dispose();
                _keystoneClient = null;
            }

            return Task.CompletedTask;
        }

        public ProjectDetails[] GetProjects()
        {
            // Returns the stored array itself; Connect replaces the array rather than changing it,
            // so callers must not write into it.
            lock (_lock) return _projects;
        }

        public IProjectClient[] GetProjectClients()
        {
            // A copy taken under the lock; a later Connect or Disconnect does not change it.
            lock (_lock) return _projectClients.Values.Cast<IProjectClient>().ToArray();
        }

        public IProjectClient GetProjectClient(string projectId)
        {
            lock (_lock)
            {
                // A null id goes straight to the not-found exception instead of making the
                // dictionary throw.
                if (projectId != null && _projectClients.TryGetValue(projectId, out var projectClient))
                    return projectClient;
            }

            throw new OpenstackNotFoundException($"Project '{projectId}' is not connected");
        }

        public string GetKeystoneApiVersion()
        {
            // Throws OpenstackDisconnectedException before Connect or after Disconnect, and blocks
            // on the async call.
            return GetKeystoneClient().GetVersionAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            Disconnect().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The domain client gets no region, no service list and no certificate validator.
        /// </summary>
        private IProjectClientEx CreateProjectClient(Uri address, string apiVersion, string regionId, string sessionCookie,
            ProjectDetails project)
        {
            // A project that is a domain has no services of its own.
            return project.IsDomain
                ? new ProjectAsDomainClient(address, apiVersion, sessionCookie, project, _settingsProvider, _httpExtensionsFactory, _logger)
                : new ProjectClient(address, apiVersion, sessionCookie, regionId, _servicesToConnect, project,
                    _certificateValidator, _settingsProvider, _httpExtensionsFactory, _logger);
        }

        private IKeystoneServiceClient GetKeystoneClient()
        {
            // The lock covers only reading the field; the caller then uses the client outside it.
            lock (_lock) return _keystoneClient ?? throw new OpenstackDisconnectedException("Openstack client is not connected");
        }

        /// <summary>
        /// Renews the token when it is near expiry or was rejected, and hands the new one to every
        /// project client.
        /// </summary>
        private void CheckConnection()
        {
            // Runs on a thread-pool thread from the timer, where an unhandled exception would end
            // the process, so every failure is caught and logged.
            try
            {
                var keystoneClient = GetKeystoneClient();
                // When this returns false, the project clients keep their current cookie.
                if (!keystoneClient.TestConnectionAndReconnectIfNeeded())
                    return;

                // Works on a snapshot of the clients taken under the lock; the cast back holds
                // because the map stores IProjectClientEx values.
                foreach (var projectClient in GetProjectClients().Cast<IProjectClientEx>())
                {
                    // One project failing to take the cookie does not stop the rest.
                    try
                    {
                        projectClient.UpdateProjectSessionCookie(keystoneClient.SessionCookie);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(e, $"Failed to update session of project '{projectClient.ProjectDetails}'");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Connection check failed");
            }
        }
    }
}
