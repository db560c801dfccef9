/*
 * Adapts an OpenStack cloud to the generic virtualization facade. Connect builds a client limited
 * to the compute service, then inventory calls gather server groups, VMs and availability zones
 * from every enabled non-domain project and flatten them into a root, two fixed placeholder hosts,
 * one host per grouping entity chosen by configuration, and one object per distinct VM. GetUpdates
 * passes each fresh snapshot to an InventoryUpdatesHandler that is seeded on its first call.
 * Hypervisor details sit in a ten-minute timeout cache and feed a best-effort socket and core
 * count for a VM. Connect must come first, because it sets the root, the placeholder hosts and the
 * API client that the other calls read.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using CertificateHelper.Interfaces;
using Common;

using Configuration;

using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.VIIS.Logging;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.OpenStack;

using OpenstackClient.Core;
using OpenstackClient.Exceptions;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;
using OpenstackClient.Utils;

using ConnectionError = Daldario.Virtualization.Models.ConnectionError;
using VirtualizationObjectType = Daldario.Virtualization.Models.Inventory.InventoryObjectType;

#endregion // Usings.

namespace Daldario.Virtualization.OpenStack;

/// <summary>
/// Extends the generic facade with an OpenStack connect that also takes platform settings and a
/// user domain, a status query, and a best-effort CPU lookup that reports through out parameters.
/// </summary>
public interface IOpenStackServiceFacade : IVirtualizationServiceFacade, IDisposable
{
    /// <summary>
    /// Try get cpu info for VM - number of sockets and number of cores
    /// </summary>
    /// <param name="virtualMachine"> InventoryObject type VirtualMachine</param>
    void TryGetHostCpuInfoForVm(InventoryObject virtualMachine, out int numOfSockets, out int numOfCores);

    /// <summary>
    ///     Connects to the target virtualization system.
    /// </summary>
    /// <param name="address"> Address of the service</param>
    /// <param name="specificSettings">OpenStack specific settings for connection</param>
    /// <param name="domain"> OpenStack user domain name or domain ID </param>
    /// <param name="username"> Username to authenticate against keystone</param>
    /// <param name="password"> Password to authenticate against keystone</param>
    void Connect(ServiceAddress address, OpenStackSpecificSettings specificSettings, string domain, string username, string password);

    /// <summary>
    ///     Gets connection status info.
    /// </summary>
    ConnectionStatusInfo GetConnectionStatus();
}

/// <summary>
/// Openstack Service Facade
/// </summary>
public class OpenStackServiceFacade: IOpenStackServiceFacade
{
    /// <summary>
    /// Constructor for OpenStackServiceFacade
    /// </summary>
    /// <param name="openStackPlatformType">OpenStack platform type</param>
    /// <param name="certificateValidator">Certificate validator</param>
    /// <param name="configDataProvider">Configuration data provider</param>
    /// <param name="parentLogger">Component logger</param>
    public OpenStackServiceFacade(OpenStackPlatformType openStackPlatformType, ICertificateValidator certificateValidator, IConfigDataProvider configDataProvider, IComponentLogger parentLogger)
    {
        // The handler starts uninitialized; GetUpdates seeds it with the first inventory snapshot
        // it sees.
        _inventoryUpdatesHandler = new InventoryUpdatesHandler();
        _configDataProvider = configDataProvider;
        _certificateValidator = certificateValidator;
        _logger = parentLogger.CreateChildLogger(GetType());
        // The provider is filled once here from configuration, so it holds the values read at
        // construction.
        _openstackSettingsProvider = new OpenstackSettingsProvider
        {
            ConnectionStatusPeriod = configDataProvider.HypervisorSpecificSettings.OpenstackSettings.ConnectionStatusPeriod,
            EndpointInterfaceType = configDataProvider.HypervisorSpecificSettings.OpenstackSettings.EndpointInterfaceType,
            KeystoneApiVersion = configDataProvider.HypervisorSpecificSettings.OpenstackSettings.KeystoneApiVersion
        };
        _openStackPlatformType = openStackPlatformType;
        // Field initializers run before the constructor body, so _updateHypervisorsCacheTimeout is
        // already ten minutes here; the cache is given GetHypervisors as its source and an empty
        // array as its default value.
        _hypervisorList = new TimeoutCache<IEnumerable<HypervisorDetails>>(() => GetHypervisors(), Array.Empty<HypervisorDetails>(), _updateHypervisorsCacheTimeout, true);
        // Starts as the configured Keystone version; Connect replaces it with the version the
        // server reports, when one is returned.
        _version = _openstackSettingsProvider.KeystoneApiVersion;
    }

    /// <inheritdoc />
    public VirtualizationServiceInfo ServiceInfo => new()
    {
        Name = OpenStackPlatformTypeToHypervisorName(_openStackPlatformType),
        Version = _version,
        OsEdition = OpenStackPlatformTypeToOsEdition(_openStackPlatformType),
    };

    /// <inheritdoc />
    public void Connect(ServiceAddress address, OpenStackSpecificSettings specificSettings, string domain, string username, string password)
    {
        // Any client error raised during connection reaches the caller as a
        // VirtualizationServiceFacadeException carrying a connection error code.
        HandleExceptions(() =>
        {
            _address = address.ToString();

            // The root's id is a constant, so every host built later can name it as its parent,
            // and its display name is the service address.
            _rootObject = new InventoryObject
            {
                Id = _rootObjectId,
                Type = VirtualizationObjectType.Root,
                Properties =
                {
                    [PropertyKey.Name] = _address,
                }
            };

            // Both placeholder hosts hang under the root with fixed ids and are emitted in every
            // inventory, whatever grouping mode is configured.
            _fakeHostsForParentlessVms = new[]
            {
                new InventoryObject
                {
                    Id = ParentlessSvmHostId,
                    Type = VirtualizationObjectType.Host,
                    ParentId = _rootObjectId,
                    Properties =
                    {
                        [PropertyKey.Uuid] = ParentlessSvmHostId,
                        [PropertyKey.Name] = _address,
                    }
                },
                new InventoryObject
                {
                    Id = ParentlessAgentHostId,
                    Type = VirtualizationObjectType.Host,
                    ParentId = _rootObjectId,
                    Properties =
                    {
                        [PropertyKey.Uuid] = ParentlessAgentHostId,
                        [PropertyKey.Name] = _address,
                    }
                },
            };

            // The previous client is disposed and cleared before the new one is built, so a
            // failing reconnect leaves no disposed client referenced.
            if (_apiClient is not null)
            {
                _apiClient.Dispose();
                _apiClient = null;
            }

            // ClientFactory is a static, replaceable delegate; it disposes a half-built client
            // itself if connecting fails.
            _apiClient = ClientFactory(address, specificSettings, domain, username, password, _certificateValidator, _openstackSettingsProvider, _logger);
            // Does not throw: on error or a null answer it falls back to the configured Keystone
            // version.
            _version = GetKeystoneServiceVersion_NoThrow();
        });
    }

    /// <summary>
    /// OpenStack needs its specific settings and the user's domain: callers use the overload above.
    /// </summary>
    void IVirtualizationServiceFacade.Connect(ServiceAddress address, string username, string password) =>
        throw new NotSupportedException("OpenStack connection needs its specific settings and domain");

    /// <inheritdoc />
    public ConnectionStatusInfo GetConnectionStatus()
    {
        // Reads the status from whatever client the last successful Connect created.
        return _apiClient.ConnectionStatus;
    }

    /// <inheritdoc />
    public void Disconnect()
    {
        // The null-conditional dispose lets Disconnect, and therefore Dispose, run more than once.
        _rootObject = null;
        _apiClient?.Dispose();
        _apiClient = null;
    }

    /// <inheritdoc />
    /// <exception cref="VirtualizationServiceFacadeException">
    ///     <see cref="VirtualizationServiceFacadeException.ErrorCode"/> contains specific error. 
    /// </exception>
    public IReadOnlyCollection<InventoryObject> GetInventoryObjects()
    {
        // ToArray forces the lazy sequences, including the yield-based VM builder, to run inside
        // HandleExceptions, so failures during enumeration are wrapped too.
        return HandleExceptions(() => GetInventoryObjectsImpl().ToArray());
    }

    /// <inheritdoc />
    public IReadOnlyCollection<Update> GetUpdates()
    {
        // Fetches a full snapshot each call; errors surface here as facade exceptions before the
        // handler is touched.
        var inventory = GetInventoryObjects();

        // On the first call the handler is seeded with this same snapshot before it is asked for
        // updates.
        if (!_inventoryUpdatesHandler.IsInitialized)
        {
            _inventoryUpdatesHandler.Initialize(inventory);

            _logger.Trace("InventoryUpdatesHandler initialized");
        }

        return _inventoryUpdatesHandler.GetUpdates(inventory);
    }

    /// <inheritdoc />
    public void TryGetHostCpuInfoForVm(InventoryObject virtualMachine, out int numOfSockets, out int numOfCores)
    {
        // These defaults are what the caller gets when the VM's hypervisor is not found or any
        // step fails.
        numOfSockets = 1;
        numOfCores = 1;

        try
        {
            // The project id comes from the ProjectId property that GetVmsInventoryObjects fills
            // from the VM's tenant id.
            var projectClient = _apiClient.GetProjectClient(virtualMachine.Properties[PropertyKey.ProjectId]);
            var vmInfo = projectClient.GetVmAsync(virtualMachine.Id).GetAwaiter().GetResult();

            var cachedHypervisors = _hypervisorList.GetCachedOrCalculate();
            // Matches by the node id in the VM's metadata first, comparing the hypervisor id as a
            // string, and falls back to the hypervisor host name.
            var hypervisorInfo = cachedHypervisors.FirstOrDefault(x => string.Equals(x.Id.ToString(), vmInfo.Metadata?.NodeId)) ??
                                 cachedHypervisors.FirstOrDefault(x => string.Equals(x.Name, vmInfo.HypervisorHostname));
            if (hypervisorInfo is null)
            {
                return;
            }

            // Each value goes through Utils.GetPositiveValueOrDefault with 1 as its other two
            // arguments; total cores are sockets times cores per socket, so 2 sockets with 8 cores
            // each give 16.
            numOfSockets = Utils.GetPositiveValueOrDefault(hypervisorInfo.NumberOfSockets, 1, 1);
            var numOfCoresPerSocket = Utils.GetPositiveValueOrDefault(hypervisorInfo.NumberOfCoresPerSocket, 1, 1);
            numOfCores = numOfSockets * numOfCoresPerSocket;
        }
        catch (Exception e)
        {
            // The exception is logged and swallowed, so the out values keep 1 or whatever had
            // already been assigned.
            _logger.Warn(e, "Error while getting sockets and cores");
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Disconnect();
    }

    private IEnumerable<InventoryObject> GetInventoryObjectsImpl()
    {
        // A filtered sequence over the client's projects; it is enumerated in the loop below and
        // again in Project mode.
        var projectClients = GetProjectClients();

        Func<VmDetails, string> getParentIdAction;
        Func<IEnumerable<InventoryObject>> getParentObjectsFunc;

        // The comparers collapse entries that several projects return, so each VM, server group
        // and zone is kept once.
        var allVmDetails = new HashSet<VmDetails>(new EqualityComparers.VmEqualityComparer());
        var serverGroups = new HashSet<ServerGroupDetails>(new EqualityComparers.ServerGroupEqualityComparer());
        var availabilityZones = new HashSet<AvailabilityZoneDetails>(new EqualityComparers.AvailabilityZoneEqualityComparer());

        foreach (var projectClient in projectClients)
        {
            // Each call blocks on the async result, so projects are queried one after another.
            foreach (var serverGroup in projectClient.GetServerGroupsAsync().GetAwaiter().GetResult())
            {
                serverGroups.Add(serverGroup);
            }

            foreach (var vm in projectClient.GetVmsAsync().GetAwaiter().GetResult())
            {
                allVmDetails.Add(vm);
            }

            foreach (var availabilityZone in projectClient.GetAvailabilityZonesAsync().GetAwaiter().GetResult())
            {
                availabilityZones.Add(availabilityZone);
            }
        }

        // The locality setting decides which entity becomes a VM's parent host and which host
        // objects are emitted.
        switch (_configDataProvider.HypervisorSpecificSettings.OpenstackSettings.StandardAlgorithmSvmLocality)
        {
            case OpenStackEntity.ServerGroup:
                // The parent is the first server group listing the VM; a VM in no group gets null
                // and falls back to the placeholder host.
                getParentIdAction = vm => serverGroups.FirstOrDefault(x => x.Members?.Contains(vm.Uuid) is true)?.Id;
                getParentObjectsFunc = () => GetHostsForServerGroups(serverGroups);
                break;
            case OpenStackEntity.Project:
                // The tenant id matches a project host only if that project is enabled and not a
                // domain, since only those projects become hosts.
                getParentIdAction = vm => vm.TenantId;
                getParentObjectsFunc = () => GetHostsForProjects(projectClients.Select(x => x.ProjectDetails));
                break;
            case OpenStackEntity.AvailabilityZone:
                // Zone hosts use the zone name as their id, so the VM's zone name links it
                // directly.
                getParentIdAction = vm => vm.AvailabilityZone;
                getParentObjectsFunc = () => GetHostsForAvailabilityZone(availabilityZones);
                break;

            default:
                // An unrecognised setting throws; under HandleExceptions it becomes a ServerError.
                throw new ArgumentOutOfRangeException("mapping", _configDataProvider.HypervisorSpecificSettings.OpenstackSettings.StandardAlgorithmSvmLocality, null);
        }

        // Yields the root, then the placeholder hosts, then the entity hosts and finally the VMs,
        // so parents are listed before their children.
        return new[] { _rootObject }
            .Concat(_fakeHostsForParentlessVms)
            .Concat(getParentObjectsFunc())
            .Concat(GetVmsInventoryObjects(allVmDetails, getParentIdAction, serverGroups));
    }

    private IEnumerable<InventoryObject> GetVmsInventoryObjects(
        IEnumerable<VmDetails> vmDetails,
        Func<VmDetails, string> getParentIdFunc,
        IEnumerable<ServerGroupDetails> serverGroups)
    {
        // Built lazily with yield, so no VM object is created until the caller enumerates.
        foreach (var vm in vmDetails)
        {
            var obj = new InventoryObject
            {
                Id = vm.Uuid,
                Type = VirtualizationObjectType.VirtualMachine,
                Properties =
                {
                    [PropertyKey.Uuid] = vm.Uuid,
                    [PropertyKey.Name] = vm.Name,
                    [PropertyKey.ProjectId] = vm.TenantId
                }
            };

            // Lists every server group containing the VM, joined by ';', e.g. "g1;g2"; a VM in no
            // group gets an empty string.
            obj.Properties[PropertyKey.ServerGroupIds] = string.Join(";", serverGroups
                .Where(x => x.Members?.Contains(vm.Uuid) is true)
                .Select(x => x.Id));

            obj.Properties[PropertyKey.AvailabilityZone] = vm.AvailabilityZone;

            obj.Properties[PropertyKey.IpAddresses] =
                string.Join(";", vm.Addresses?.SelectMany(x => x.Value?.Where(__ => __.Version == 4).Select(__ => __.Ip) ?? Array.Empty<string>()).Distinct() ??
                                 Array.Empty<string>());

            var parentId = getParentIdFunc(vm);

            // A null or empty parent id places the VM under the agent placeholder host.
            obj.ParentId = string.IsNullOrEmpty(parentId) ? ParentlessAgentHostId : parentId;

            yield return obj;
        }
    }

    /// <summary>
    /// One host per server group; like every host, its name is the service address rather than the
    /// group's name.
    /// </summary>
    private IEnumerable<InventoryObject> GetHostsForServerGroups(IEnumerable<ServerGroupDetails> serverGroups) =>
        serverGroups.Select(x => new InventoryObject
        {
            Id = x.Id,
            Type = VirtualizationObjectType.Host,
            ParentId = _rootObject.Id,
            Properties =
            {
                [PropertyKey.Uuid] = x.Id,
                [PropertyKey.Name] = _address,
            }
        });

    /// <summary>
    /// One host per filtered project, keyed by the project id that VMs carry as their tenant id.
    /// </summary>
    private IEnumerable<InventoryObject> GetHostsForProjects(IEnumerable<ProjectDetails> projects) =>
        projects.Select(x => new InventoryObject
        {
            Id = x.Id,
            Type = VirtualizationObjectType.Host,
            ParentId = _rootObject.Id,
            Properties =
            {
                [PropertyKey.Uuid] = x.Id,
                [PropertyKey.Name] = _address,
            }
        });

    /// <summary>
    /// Uses the zone name as both id and Uuid, since that is the value VMs report.
    /// </summary>
    private IEnumerable<InventoryObject> GetHostsForAvailabilityZone(IEnumerable<AvailabilityZoneDetails> availabilityZones) =>
        availabilityZones.Select(x => new InventoryObject
        {
            Id = x.ZoneName,
            Type = VirtualizationObjectType.Host,
            ParentId = _rootObject.Id,
            Properties =
            {
                [PropertyKey.Uuid] = x.ZoneName,
                [PropertyKey.Name] = _address,
            }
        });

    /// <summary>
    /// Hypervisors seen from several projects are merged by the comparer; a project that forbids
    /// the listing is only traced and skipped, while any other error propagates.
    /// </summary>
    private IEnumerable<HypervisorDetails> GetHypervisors()
    {
        var hypervisors = new HashSet<HypervisorDetails>(new EqualityComparers.HypervisorEqualityComparer());
        foreach (var projectClient in GetProjectClients())
        {
            try
            {
                foreach (var h in projectClient.GetHypervisorsAsync().GetAwaiter().GetResult())
                {
                    hypervisors.Add(h);
                }
            }
            catch (OpenstackForbiddenException)
            {
                _logger.Trace($"Insufficient permissions for getting hypervisors in project: {projectClient.ProjectDetails}");
            }
        }

        return hypervisors;
    }

    /// <summary>
    /// Exclude domains and disabled projects
    /// </summary>
    private IEnumerable<IProjectClient> GetProjectClients()
    {
        // Keeps projects whose Enabled is true and that are not domains, so disabled projects
        // never contribute VMs, hosts or hypervisors.
        return _apiClient.GetProjectClients().Where(x => x.ProjectDetails.Enabled == true && !x.ProjectDetails.IsDomain);
    }

    private string GetKeystoneServiceVersion_NoThrow()
    {
        string version = null;

        try
        {
            // Any exception, not just client errors, is caught and logged as a warning.
            version = _apiClient.GetKeystoneApiVersion();
        }
        catch (Exception)
        {
            _logger.Warn($"{nameof(GetKeystoneServiceVersion_NoThrow)}: Error while getting keystone service version");
        }

        // A null from the client is treated the same as a failure.
        return version ?? _openstackSettingsProvider.KeystoneApiVersion;
    }


    /// <summary>
    /// Exception handler for wrapping OpenStack API specific errors into <see cref="VirtualizationServiceFacadeException" />.
    /// </summary>
    private T HandleExceptions<T>(Func<T> func)
    {
        try
        {
            // Maps client errors to connection codes: bad credentials and missing permissions both
            // become AccessDenied, certificate problems InvalidCertificate, and unavailability or
            // anything else ServerError.
            return func();
        }
        catch (OpenstackUnauthorizedException e)
        {
            _logger.Warn("Invalid credentials");
            throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, e);
        }
        catch (OpenstackForbiddenException e)
        {
            _logger.Warn("Insufficient permissions");
            throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, e);
        }
        catch (OpenstackCertificateException e)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.InvalidCertificate, e);
        }
        catch (OpenstackServiceUnavailableException e)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, e);
        }
        catch (Exception e)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, e);
        }
    }

    private void HandleExceptions(Action action)
    {
        // Adapts an Action to the generic overload so both share one set of catch blocks.
        HandleExceptions<object>(() =>
        {
            action();
            return null;
        });
    }

    /// <summary>
    /// The display name used by ServiceInfo; an unknown platform throws a plain Exception, not
    /// wrapped by HandleExceptions.
    /// </summary>
    private static string OpenStackPlatformTypeToHypervisorName(OpenStackPlatformType openStackPlatformType) =>
        openStackPlatformType switch
        {
            OpenStackPlatformType.OpenStack => "OpenStack",
            OpenStackPlatformType.Tionix => "Tionix",
            OpenStackPlatformType.VkCloudOpenStack => "VkCloudOpenStack",
            _ => throw new Exception($"{nameof(OpenStackPlatformTypeToHypervisorName)}: {openStackPlatformType} not supported"),
        };

    /// <summary>
    /// Currently yields the same strings as the hypervisor name for each platform.
    /// </summary>
    private static string OpenStackPlatformTypeToOsEdition(OpenStackPlatformType openStackPlatformType) =>
        openStackPlatformType switch
        {
            OpenStackPlatformType.OpenStack => "OpenStack",
            OpenStackPlatformType.Tionix => "Tionix",
            OpenStackPlatformType.VkCloudOpenStack => "VkCloudOpenStack",
            _ => throw new Exception($"{nameof(OpenStackPlatformTypeToOsEdition)}: {openStackPlatformType} not supported"),
        };

    private readonly IComponentLogger _logger;

    private InventoryUpdatesHandler _inventoryUpdatesHandler;
    /// <summary>
    /// Null until Connect and again after Disconnect.
    /// </summary>
    private InventoryObject? _rootObject;
    /// <summary>
    /// Replaced on every Connect, and read by each inventory build.
    /// </summary>
    private IEnumerable<InventoryObject> _fakeHostsForParentlessVms;
    private IConfigDataProvider _configDataProvider;
    private ICertificateValidator _certificateValidator;
    private IOpenstackSettingsProvider _openstackSettingsProvider;
    private string _version;
    private OpenStackPlatformType _openStackPlatformType;

    private readonly TimeoutCache<IEnumerable<HypervisorDetails>> _hypervisorList;
    /// <summary>
    /// Read once by the constructor when building the cache, so changing it afterwards has no
    /// effect on that cache.
    /// </summary>
    private TimeSpan _updateHypervisorsCacheTimeout = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Builds a manager limited to ServicesToConnect and connects using the configured protocol as
    /// the URL scheme in front of the address, plus the region, domain and credentials.
    /// </summary>
    internal static Func<ServiceAddress, OpenStackSpecificSettings, string, string, string, ICertificateValidator, IOpenstackSettingsProvider, IComponentLogger, IOpenstackClient> ClientFactory = (address, specificSettings, domain, username, password, certificateValidator, settingsProvider, logger) =>
    {
        var client = new OpenstackManager(ServicesToConnect, certificateValidator, settingsProvider, logger);
        try
        {
            client.Connect($"{specificSettings.Protocol}://{address}", specificSettings.RegionId, domain, username, password);
        }
        catch
        {
            // A manager whose Connect fails is disposed before the exception is rethrown, so the
            // caller never receives a half-connected client.
            client.Dispose();
            throw;
        }

        return client;
    };

    private string _address;
    /// <summary>
    /// Owned by this facade: replaced on each Connect and disposed by Disconnect.
    /// </summary>
    private IOpenstackClient _apiClient;

    /// <summary>
    /// Fixed ids keep the placeholder hosts' identity the same across connections and snapshots.
    /// </summary>
    public const string ParentlessSvmHostId = "ee58601c-e64f-4d7a-ae08-9db88b71af8d";
    public const string ParentlessAgentHostId = "8ae17d4e-dd50-4b1e-8d03-6f811d6e2215";

    /// <summary>
    /// Constant id shared by the root object and every host's ParentId.
    /// </summary>
    private const string _rootObjectId = "__openstack_root";

    // only compute service for vm's hardware info
    public static readonly ReadOnlyCollection<ServiceType> ServicesToConnect = new(new List<ServiceType> { ServiceType.Compute });
}
