/*
 * Connects to an OpenStack deployment and turns its enabled domains and projects into a tree of
 * virtual-infrastructure nodes. Connect builds a client through a replaceable factory and logs in.
 * It then splits projects into those whose parent is a known domain or project and parentless
 * ones, and drops domains that end up with no hosts. Any exception thrown inside Connect is
 * rethrown as a DiagnosticsException carrying problem and recommendation codes. A non-null
 * _openStackClient means connected; Disconnect and Dispose release and clear it, and
 * GetConnectionStatus needs a prior successful Connect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CertificateHelper.Interfaces;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.OpenStack.Extensions;
using Daldario.Viis.Hypervisors.OpenStack.Settings;
using Daldario.VIIS.Logging;
using OpenstackClient.Core;
using OpenstackClient.Exceptions;
using OpenstackClient.Interfaces;
using OpenstackClient.Interfaces.Exceptions;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack;

public class OpenStackSession : IVirtualInfrastructureEx
{
    /// <summary>
    /// Services the default factory asks OpenstackManager to connect to; being read-only, the list
    /// cannot be changed after type initialization.
    /// </summary>
    public static readonly ReadOnlyCollection<ServiceType> ServicesToConnect = new List<ServiceType>
    {
        ServiceType.Compute,
        ServiceType.Neutron,
        ServiceType.Cinder,
        ServiceType.Glance
    }.AsReadOnly();

    /// <summary>
    /// Static and assignable from the assembly, so replacing it changes the client every session
    /// creates on its next Connect.
    /// </summary>
    internal static Func<IOpenstackSettingsProvider, ICertificateValidator, IComponentLogger, IOpenstackClient>
        OpenstackManagerFactory =
            (settingsProvider, certificateValidator, logger) => new OpenstackManager(ServicesToConnect,
                certificateValidator, settingsProvider, logger);

    private readonly OpenStackConnectionSettings _connectionSettings;
    private readonly IComponentLogger _logger;
    private readonly IOpenstackSettingsProvider _openstackSettingsProvider;
    private readonly ISshClientFactory _sshClientFactory;
    private readonly ICertificateValidator _certificateValidator;
    private readonly OpenStackPlatformType _openStackPlatfromType;
    private IOpenstackClient _openStackClient;

    /// <summary>
    /// Root session: fixed id "__SessionRoot" and the connection address as its name.
    /// </summary>
    public OpenStackSession(OpenStackConnectionSettings connectionSettings,
        OpenStackConfigSettings openStackConfigSettings,
        ICertificateValidator certificateValidator,
        ISshClientFactory sshClientFactory,
        IComponentLogger parentComponentLogger) : this(connectionSettings,
        openStackConfigSettings,
        "__SessionRoot",
        connectionSettings.Address.AsString,
        certificateValidator,
        sshClientFactory,
        parentComponentLogger)
    {
    }

    public OpenStackSession(OpenStackConnectionSettings connectionSettings,
        OpenStackConfigSettings openStackConfigSettings,
        string uuid,
        string name,
        ICertificateValidator certificateValidator,
        ISshClientFactory sshClientFactory,
        IComponentLogger parentComponentLogger)
    {
        // Runs before any field is set, so a non-OpenStack type fails with NotSupportedException
        // and no session is built.
        ValidateHypervisorType(connectionSettings.Type);

        _connectionSettings = connectionSettings;
        _openStackPlatfromType = _connectionSettings.Type.GetOpenStackPlatformType();
        // Copies the config values once; later changes to openStackConfigSettings do not reach
        // this provider.
        _openstackSettingsProvider = new OpenstackSettingsProvider
        {
            KeystoneApiVersion = openStackConfigSettings.OpenstackKeystoneApiVersion,
            EndpointInterfaceType = openStackConfigSettings.OpenstackEndpointInterfaceType,
            ConnectionStatusPeriod = openStackConfigSettings.OpenstackConnectionStatusPeriod,
            CreateVolumeTimeout = openStackConfigSettings.OpenstackCreateVolumeTimeout,
            SupportedSvmVersions = openStackConfigSettings.SupportedSvmVersions
        };
        _certificateValidator = certificateValidator;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
        _sshClientFactory = sshClientFactory;

        Id = uuid;
        Name = name;
    }

    public bool IsConnected => _openStackClient != null;
    public string Id { get; }
    public string Name { get; }
    public HypervisorType HypervisorType => _connectionSettings.Type;
    /// <summary>
    /// Stays null until Connect succeeds.
    /// </summary>
    public IEnumerable<IVirtualInfrastructureEx> ManagedHosts { get; private set; }

    public void Dispose()
    {
        if (IsConnected) Disconnect();
    }

    public void Connect()
    {
        HandleExceptions(() =>
        {
            // A new client is built on every call to Connect.
            var openStackClient =
                OpenstackManagerFactory.Invoke(_openstackSettingsProvider, _certificateValidator, _logger);
            try
            {
                openStackClient.Connect($"{_connectionSettings.Protocol}://{_connectionSettings.Address}",
                    _connectionSettings.RegionId,
                    _connectionSettings.CredentialSettings.Domain,
                    _connectionSettings.CredentialSettings.UserName,
                    _connectionSettings.CredentialSettings.Password);
            }
            catch
            {
                // A client that failed to log in is disposed here and never stored; the rethrow
                // lets HandleExceptions map the original exception.
                openStackClient.Dispose();
                throw;
            }

            // Stored before the queries below because GetDomains reads _openStackClient.
            _openStackClient = openStackClient;

            // Drops projects that are not enabled and those that name themselves as parent.
            var openStackProjects = _openStackClient.GetProjects()
                .Where(p => p.Enabled == true && p.Id != p.ParentId)
                .ToArray();

            // Domains are found through the projects, so a domain is seen only if some enabled
            // project can report it.
            var openStackDomains = GetDomains(openStackProjects)
                .Where(d => d.Enabled == true)
                .ToArray();

            var parentlessProjects = GetParentlessProjects(openStackProjects, openStackDomains)
                .ToArray();

            // Relies on ProjectDetails equality; both arrays hold the same instances, so reference
            // equality is enough to remove them.
            var projectsWithValidParent = openStackProjects.Except(parentlessProjects)
                .ToArray();

            // Domains come first, then parentless projects, which get null as parent. The final
            // filter keeps every project but only domains with at least one managed host. The
            // second lambda of each SelectNoThrow logs a warning with the failing item's id.
            ManagedHosts = openStackDomains
                .SelectNoThrow(x => new OpenStackDomain(x, _openStackClient, projectsWithValidParent,
                        _connectionSettings.Address, _openStackPlatfromType, _openstackSettingsProvider,
                        _sshClientFactory, _logger),
                    (domain, ex) => _logger.Warn(ex, $"Failed to initialize domain: '{domain.Id}'"))
                .Cast<IVirtualInfrastructureEx>()
                .Concat(
                    parentlessProjects
                        .SelectNoThrow(x => new OpenStackProject(x, projectsWithValidParent,
                                _openStackClient, _connectionSettings.Address, _openStackPlatfromType,
                                _openstackSettingsProvider, null, _sshClientFactory, _logger),
                            (parentlessProject, ex) => _logger.Warn(ex,
                                $"Failed to initialize parentless project: '{parentlessProject.Id}'")))
                .Where(d => d is not OpenStackDomain || d.ManagedHosts.Any())
                .ToArray();
        });
    }

    public ConnectionStatusInfo GetConnectionStatus()
    {
        // Requires Connect to have succeeded; _openStackClient is null otherwise.
        return _openStackClient.ConnectionStatus;
    }

    public void Disconnect()
    {
        // Can be called repeatedly; after the first call the null check makes it do nothing.
        if (_openStackClient != null)
        {
            _openStackClient.Dispose();
            _openStackClient = null;
        }
    }

    private void ValidateHypervisorType(HypervisorType hypervisorType)
    {
        if (!hypervisorType.IsOpenStackPlatform())
            throw new NotSupportedException($"Hypervisor type {hypervisorType} is not OpenStack based");
    }

    private IEnumerable<DomainDetails> GetDomains(IEnumerable<ProjectDetails> projects)
    {
        // Deduplicates domains by Id, ignoring case, because several projects can report the same
        // domain.
        var result = new HashSet<DomainDetails>(new DomainEqualityComparer());

        foreach (var project in projects)
            try
            {
                // Skips projects that are domains and projects whose parent is a domain already
                // collected. For example, if projects A and B both sit under domain D, querying A
                // adds D, and B is then skipped without a request.
                if (project.IsDomain || result.Any(x =>
                        string.Equals(x.Id, project.ParentId, StringComparison.OrdinalIgnoreCase)))
                    continue;

                // Each query goes through a client scoped to that project's id.
                foreach (var domain in _openStackClient.GetProjectClient(project.Id).GetDomainsAsync(null).GetResult())
                    result.Add(domain);
            }
            catch (Exception ex)
            {
                // Errors are logged per project and the loop goes on, so one failing project still
                // lets the others report their domains.
                _logger.Error($"Error while getting domains for project {{{project}}}: {ex}");
            }

        return result;
    }

    private IEnumerable<ProjectDetails> GetParentlessProjects(IEnumerable<ProjectDetails> projects,
        IEnumerable<DomainDetails> domains)
    {
        // A project is parentless when it is not a domain and its ParentId matches no domain and
        // no project, ignoring case. Example: P with ParentId X, where X is neither a domain nor a
        // project id, is returned; Q with ParentId P is not.
        return projects.Where(x =>
            !x.IsDomain &&
            !domains.Any(domain => string.Equals(x.ParentId, domain.Id, StringComparison.OrdinalIgnoreCase)) &&
            !projects.Any(parentProject => string.Equals(x.ParentId, parentProject.Id, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Catch clauses are tried in order, so the final Exception clause only sees what the earlier,
    /// more specific ones let through.
    /// </summary>
    private T HandleExceptions<T>(Func<T> func)
    {
        try
        {
            return func();
        }
        catch (OpenstackUnauthorizedException ex)
        {
            // Both problem flags are combined, because a rejected login can come from a wrong
            // address or type as well as from wrong credentials.
            throw new DiagnosticsException(ProblemCodes.InvalidConnectionSettings |
                                           ProblemCodes.InvalidCredentialSettings,
                RecommendationCodes.TypeOrAddressOrCredentialName | RecommendationCodes.CredentialPassword, ex);
        }
        catch (OpenstackForbiddenException ex)
        {
            throw new DiagnosticsException(ProblemCodes.NoRootPrivilegesOnServerHypervisor,
                RecommendationCodes.UsePrivilegedAccount, ex);
        }
        catch (OpenstackCertificateException ex)
        {
            throw new DiagnosticsException(ProblemCodes.CertificateIsNotTrusted, ex);
        }
        catch (OpenstackServiceUnavailableException ex)
        {
            // Same codes as the general connection failure below.
            throw new DiagnosticsException(ProblemCodes.InvalidAdditionalConnectionOptions,
                RecommendationCodes.OptionsInIpFieldShouldBeCheck, ex);
        }
        catch (OpenstackUnsupportedKeystoneApiVersionException ex)
        {
            throw new DiagnosticsException(ProblemCodes.UnsupportedKeystoneApi,
                RecommendationCodes.ConfigureSupportedKeystoneApi, ex);
        }
        catch (OpenstackConnectionException ex)
        {
            throw new DiagnosticsException(ProblemCodes.InvalidAdditionalConnectionOptions,
                RecommendationCodes.OptionsInIpFieldShouldBeCheck, ex);
        }
        catch (Exception ex)
        {
            // Every remaining exception becomes UnknownProblem with no recommendation.
            throw new DiagnosticsException(ProblemCodes.UnknownProblem, RecommendationCodes.Empty, ex);
        }
    }

    private void HandleExceptions(Action action)
    {
        // Adapts an Action to the generic overload; the null result is discarded.
        HandleExceptions<object>(() =>
        {
            action();
            return null;
        });
    }

    /// <summary>
    /// Id-only, case-insensitive equality for the domain set in GetDomains.
    /// </summary>
    private class DomainEqualityComparer : IEqualityComparer<DomainDetails>
    {
        public bool Equals(DomainDetails x, DomainDetails y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;

            return string.Equals(x.Id, y.Id, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(DomainDetails x)
        {
            // Uses the same case-insensitive comparer as Equals, so ids that differ only in case
            // land in the same hash bucket and compare equal.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(x.Id);
        }
    }
}
