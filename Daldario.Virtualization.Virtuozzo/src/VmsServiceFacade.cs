/*
 * Adapts the REST client to the generic virtualization facade. Connect creates an authorized
 * IVmsApiClient, records the release version and seeds the InventoryUpdatesHandler with a first
 * inventory snapshot. GetInventoryObjects builds a flat list of root, clusters, online hosts and
 * virtual machines, linked through string ids and ParentId, and GetUpdates rebuilds that list and
 * passes it to the updates handler. Connect and GetInventoryObjects run through HandleExceptions,
 * which turns server error codes and HTTP failures into VirtualizationServiceFacadeException with
 * a ConnectionError. The private readers dereference _vmsClient and _address with !, so they
 * depend on Connect having run first.
 */
using Common;

using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.Virtuozzo.Extensions;
using Daldario.Virtualization.Virtuozzo.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;

namespace Daldario.Virtualization.Virtuozzo;

public class VmsServiceFacade : IVirtualizationServiceFacade
{
    private readonly InfrastructureType _infrastructureType;
    private readonly IComponentLogger _logger;
    private readonly InventoryUpdatesHandler _inventoryUpdatesHandler;
    /// <summary>
    /// Set by Connect as soon as the factory returns, even if later steps of Connect fail; cleared
    /// by Disconnect.
    /// </summary>
    private IVmsApiClient? _vmsClient;
    private ServiceAddress? _address;
    /// <summary>
    /// Holds only the release; the root object's InfrastructureVersion also includes the build.
    /// </summary>
    private string? _version;
    /// <summary>
    /// Overwritten by every ONLINE node that GetHosts enumerates, so it ends up holding the OS of
    /// the last such node.
    /// </summary>
    private string? _osVersion;

    public VmsServiceFacade(InfrastructureType infrastructureType, IComponentLogger parentLogger)
    {
        _infrastructureType = infrastructureType;
        _logger = parentLogger.CreateChildLogger(GetType());
        _inventoryUpdatesHandler = new InventoryUpdatesHandler();
    }

    /// <summary>
    /// Built anew on each read. The name lookup throws ArgumentOutOfRangeException for any
    /// infrastructure type other than the two mapped, and Version and OsEdition stay null until
    /// Connect and the first host enumeration have run.
    /// </summary>
    public VirtualizationServiceInfo ServiceInfo =>
        new()
        {
            Name = VmsInfrastructureTypeToInfrastructureName(_infrastructureType),
            Version = _version,
            OsEdition = _osVersion
        };

    public void Connect(ServiceAddress address, string username, string password)
    {
        HandleExceptions(() =>
        {
            _address = address;
            // ClientFactory logs in before returning, and GetResult rethrows the original
            // exception, so HandleExceptions can match VmsException codes.
            _vmsClient = VmsApiClient.ClientFactory(address, username, password, _logger).GetResult();

            var version = _vmsClient.GetVersionAsync().GetResult();
            _version = version.Release;

            // This first inventory read becomes the baseline for later GetUpdates calls.
            var inventoryObjects = GetInventoryObjects();
            _inventoryUpdatesHandler.Initialize(inventoryObjects);
        });
    }

    /// <summary>
    /// A second call only clears _version again; _address and _osVersion keep their last values.
    /// </summary>
    public void Disconnect()
    {
        if (_vmsClient is not null)
        {
            _vmsClient.Dispose();
            _vmsClient = null;
        }

        _version = null;
    }

    public IReadOnlyCollection<InventoryObject> GetInventoryObjects()
    {
        return HandleExceptions(() =>
        {
            var rootObject = GetRootObject();
            var inventoryObjects = new List<InventoryObject> { rootObject };

            // Objects are listed parents first: root, clusters, hosts, then VMs. ToArray runs each
            // lazy iterator here, so its REST call happens inside HandleExceptions.
            var clusters = GetClusters(rootObject).ToArray();
            inventoryObjects.AddRange(clusters);

            var hosts = GetHosts(rootObject).ToArray();
            inventoryObjects.AddRange(hosts);

            var virtualMachines = GetVirtualMachines().ToArray();
            inventoryObjects.AddRange(virtualMachines);

            return inventoryObjects;
        });
    }

    public IReadOnlyCollection<Update> GetUpdates()
    {
        // Always fetches a full inventory; if Connect never reached Initialize, this snapshot
        // becomes the baseline before updates are computed from it.
        var inventoryObjects = GetInventoryObjects();
        if (!_inventoryUpdatesHandler.IsInitialized)
        {
            _inventoryUpdatesHandler.Initialize(inventoryObjects);
            Debug("InventoryUpdatesHandler initialized");
        }

        return _inventoryUpdatesHandler.GetUpdates(inventoryObjects);
    }

    public void Dispose()
    {
        Disconnect();
    }

    /// <summary>
    /// Asks the server for its version again instead of using _version, and joins release and
    /// build; for example, release 7.0 and build 123 give 7.0/123.
    /// </summary>
    private InventoryObject GetRootObject()
    {
        var versionResult = _vmsClient!.GetVersionAsync().GetResult();
        var version = $"{versionResult.Release}/{versionResult.Build}";

        var result = new InventoryObject
        {
            Id = "vms_root",
            Type = InventoryObjectType.Root,
            Properties =
            {
                { PropertyKey.Address, _address!.Host.ToString() },
                { PropertyKey.InfrastructureVersion, version },
            },
        };

        return result;
    }

    /// <summary>
    /// Lazy iterator: the clusters request is sent when enumeration starts, not when the method is
    /// called.
    /// </summary>
    private IEnumerable<InventoryObject> GetClusters(InventoryObject rootObject)
    {
        Debug("Retrieving clusters...");

        var currentItems = _vmsClient!.GetClustersAsync().GetResult();
        foreach (var currentItem in currentItems)
        {
            Debug($"Cluster: id='{currentItem.ClusterId}', name='{currentItem.Name}'");

            // A cluster with id 3 gets the id cluster:3, and every cluster hangs off the root.
            yield return new InventoryObject
            {
                Id = ClusterIdToInventoryObjectId(currentItem.ClusterId),
                Type = InventoryObjectType.Cluster,
                ParentId = rootObject.Id,
                Properties = { { PropertyKey.Name, currentItem.Name } },
            };
        }
    }

    private IEnumerable<InventoryObject> GetHosts(InventoryObject rootObject)
    {
        Debug("Retrieving hosts...");

        var currentItems = _vmsClient!.GetNodesAsync().GetResult();
        foreach (var currentItem in currentItems)
        {
            Debug($"Host: id='{currentItem.NodeId}', clusterId='{currentItem.ClusterId}', name='{currentItem.Name}'");

            // Only nodes whose status is exactly ONLINE become hosts; all others are logged and
            // dropped.
            if (currentItem.Status != "ONLINE")
            {
                Debug("The node is not ONLINE, skipping: status='" + currentItem.Status + "'");
                continue;
            }

            _osVersion = currentItem.Os;
            // A node with id 7 in cluster 3 gets the id cluster:3/node:7; without a cluster it
            // gets cluster:null/node:7, and its parent is the root rather than a cluster object.
            var result = new InventoryObject
            {
                Id = NodeIdToInventoryObjectId(currentItem.ClusterId, currentItem.NodeId),
                Type = InventoryObjectType.Host,
                ParentId = currentItem.ClusterId is null
                    ? rootObject.Id
                    : ClusterIdToInventoryObjectId(currentItem.ClusterId),
            };

            result.Properties.Add(PropertyKey.Address, currentItem.IpAddress);
            // A missing hw_info, cpu or count reaches Utils.GetPositiveValueOrDefault as null
            // through the ?. chain instead of throwing, with 1 as the default argument.
            result.Properties.Add(PropertyKey.NumberOfCores, Utils.GetPositiveValueOrDefault(currentItem.HwInfo?.Cpu?.Cores, 1).ToString());
            result.Properties.Add(PropertyKey.NumberOfProcessors, Utils.GetPositiveValueOrDefault(currentItem.HwInfo?.Cpu?.Sockets, 1).ToString());
            result.Properties.Add(PropertyKey.OsVersion, _osVersion);
            result.Properties.Add(PropertyKey.InfrastructureVersion, currentItem.VirtProduct);

            yield return result;
        }
    }

    /// <summary>
    /// Each VM is parented by a host id built the same way as in GetHosts, from the VM's own
    /// cluster and node ids.
    /// </summary>
    private IEnumerable<InventoryObject> GetVirtualMachines()
    {
        Debug("Retrieving virtual machines...");

        var currentItems = _vmsClient!.GetVirtualMachinesAsync().GetResult();
        foreach (var currentItem in currentItems)
        {
            Debug($"Virtual machine: vmId='{currentItem.VmId}', nodeId='{currentItem.NodeId}', clusterId='{currentItem.ClusterId}', name='{currentItem.Name}'");

            // For example, cluster 3, node 7 and VM 12 give cluster:3/node:7/vm:12. Guid.Parse
            // followed by ToString rewrites the UUID in lowercase hyphenated form without braces;
            // a value that is not a GUID throws FormatException, which HandleExceptions reports as
            // ServerError.
            yield return new InventoryObject
            {
                Id = VmIdToInventoryObjectId(currentItem.ClusterId, currentItem.NodeId, currentItem.VmId),
                Type = InventoryObjectType.VirtualMachine,
                ParentId = NodeIdToInventoryObjectId(currentItem.ClusterId, currentItem.NodeId),
                Properties =
                {
                    { PropertyKey.Name, currentItem.Name },
                    { PropertyKey.Uuid, Guid.Parse(currentItem.Uuid).ToString() }
                },
            };
        }
    }

    /// <summary>
    /// Filters are tried in order: error codes for bad credentials or missing permissions map to
    /// AccessDenied, TLS authentication failures to InvalidCertificate, socket failures to
    /// NetworkError, and anything else to ServerError. The original exception is always kept as the
    /// inner exception.
    /// </summary>
    private T HandleExceptions<T>(Func<T> func)
    {
        try
        {
            return func.Invoke();
        }
        catch (VmsException exception) when (exception.Code == "UserUnauthorized")
        {
            Warn("Invalid credentials");

            throw new VirtualizationServiceFacadeException(
                ConnectionError.AccessDenied,
                exception);
        }
        catch (VmsException exception) when (exception.Code == "UserDontHavePermissions")
        {
            Warn("Insufficient permissions");

            throw new VirtualizationServiceFacadeException(
                ConnectionError.AccessDenied,
                exception);
        }
        catch (HttpRequestException exception) when (exception.InnerException is AuthenticationException)
        {
            // An AuthenticationException inside HttpRequestException comes from the TLS handshake,
            // for example when the server's certificate is rejected.
            throw new VirtualizationServiceFacadeException(
                ConnectionError.InvalidCertificate,
                exception);
        }
        catch (HttpRequestException exception) when (exception.InnerException is System.Net.Sockets.SocketException)
        {
            // Refused connections and unreachable hosts arrive as a SocketException inside the
            // HttpRequestException.
            throw new VirtualizationServiceFacadeException(
                ConnectionError.NetworkError,
                exception);
        }
        // An error that a nested call has already mapped (Connect reads the inventory) keeps its own.
        catch (Exception exception) when (exception is not VirtualizationServiceFacadeException)
        {
            throw new VirtualizationServiceFacadeException(
                ConnectionError.ServerError,
                exception);
        }
    }

    /// <summary>
    /// Adapts an Action to the Func overload so that both share the same exception mapping.
    /// </summary>
    private void HandleExceptions(Action action)
    {
        HandleExceptions(() =>
        {
            action.Invoke();
            return 0; // irrelevant
        });
    }

    /// <summary>
    /// Needs _address, which Connect sets first; called earlier, the ! dereference throws
    /// NullReferenceException.
    /// </summary>
    private void Warn(string message)
    {
        VirtualizationServiceFacadeLogger.Warn(_logger, "Virtuozzo", _address!.ToString(), message);
    }

    private void Debug(string message)
    {
        VirtualizationServiceFacadeLogger.Debug(_logger, "Virtuozzo", _address!.ToString(), message);
    }

    /// <summary>
    /// A null cluster id becomes the literal text null, giving cluster:null.
    /// </summary>
    private static string ClusterIdToInventoryObjectId(int? clusterId)
        => "cluster:" + (clusterId?.ToString() ?? "null");

    private static string NodeIdToInventoryObjectId(int? clusterId, int nodeId)
        => $"{ClusterIdToInventoryObjectId(clusterId)}/node:{nodeId}";

    private static string VmIdToInventoryObjectId(int? clusterId, int nodeId, int vmId)
        => $"{NodeIdToInventoryObjectId(clusterId, nodeId)}/vm:{vmId}";

    /// <summary>
    /// Only the two mapped types have a display name; any other InfrastructureType throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static string VmsInfrastructureTypeToInfrastructureName(InfrastructureType infrastructureType)
    {
        return infrastructureType switch
        {
            InfrastructureType.Rosplatforma => "Skala-R",
            InfrastructureType.BasisVControl => "BasisVControl",
            _ => throw new ArgumentOutOfRangeException(
                nameof(infrastructureType),
                infrastructureType,
                $"{nameof(VmsInfrastructureTypeToInfrastructureName)}: {infrastructureType} is not R-Virtualization platform based"),
        };
    }
}
