/*
 * Implements the virtualization facade for a VMware server. Connect opens a connector, checks the
 * API version, logs in and checks read privileges. Only after all of these succeed does it store
 * the client and create the updates handler. If a step after connecting fails, the new connector
 * is disconnected and the error is rethrown. GetInventoryObjects returns a root object plus every
 * object found through a temporary container view, and GetUpdates returns the handler's changes.
 * Faults raised in Connect and GetUpdates are turned by HandleVimFaults into facade exceptions
 * that carry a connection error.
 */
using Daldario.VIIS.Logging;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.VmWare.Extensions;
using VimApi;
using VmWareConnector;
using VmWareConnector.Exceptions;
using VmWareConnector.Model;
using FaultException = System.ServiceModel.FaultException;
using RuntimeFaultException = System.ServiceModel.FaultException<VimApi.RuntimeFault>;
using NoPermissionFaultException = System.ServiceModel.FaultException<VimApi.NoPermission>;
using InvalidLoginFaultException = System.ServiceModel.FaultException<VimApi.InvalidLogin>;
using SecurityErrorFaultException = System.ServiceModel.FaultException<VimApi.SecurityError>;

namespace Daldario.Virtualization.VmWare;

public sealed class VmWareServiceFacade : IVirtualizationServiceFacade
{
    /// <summary>
    /// CheckApiVersion refuses servers whose parsed apiVersion is below 5.0.
    /// </summary>
    private static readonly Version MinimumApiVersion = new(5, 0);

    private readonly IComponentLogger _logger;
    /// <summary>
    /// Null until Connect succeeds and again after Disconnect; read it through ConnectedClient to
    /// get a clear error when it is unset.
    /// </summary>
    private IVimConnector? _client;
    private ServiceAddress? _address;
    private VmWareUpdatesHandler? _updatesHandler;

    /// <summary>
    /// The user must hold every one of these privileges on the root folder for Connect to succeed.
    /// </summary>
    private static readonly string[] ReadOnlyPrivileges =
    {
        "System.Anonymous",
        "System.Read",
        "System.View"
    };

    public VmWareServiceFacade(IComponentLogger parentLogger)
    {
        _logger = parentLogger.CreateChildLogger(GetType());
    }

    private IVimConnector ConnectedClient
    {
        get
        {
            if (_client is null)
            {
                throw new InvalidOperationException($"VmWare client {_address} is not connected.");
            }

            return _client;
        }
        set
        {
            // ReSharper disable once ConvertToLambdaExpression
            _client = value;
        }
    }

    /// <summary>
    /// Version and OsEdition are null while not connected.
    /// </summary>
    public VirtualizationServiceInfo ServiceInfo => new()
    {
        Name = "ESXi", Version = _client?.ServiceContent.about.version,
        OsEdition = _client?.ServiceContent.about.osType
    };

    public void Connect(ServiceAddress address, string username, string password)
    {
        HandleVimFaults(() =>
        {
            _address = address;

            var options = new ConnectOptions()
            {
                Address = address.Host.AsString,
                Port = (ushort?)address.Port?.ValueOrDefault?.AsInt,
                Username = username,
                Password = password
            };

            var client = VimConnectorFactory.Create(options, _logger);
            client.ConnectAsync().GetAwaiter().GetResult();

            // The connector is now connected but not logged in; any throw from here on disconnects
            // it before the error is rethrown.
            try
            {
                CheckApiVersion(client);

                _logger.Debug($"Trying to log in with username='{username}'...");

                client.LoginAsync().GetAwaiter().GetResult();

                CheckPermissions(client);
            }
            catch
            {
                try
                {
                    client.DisconnectAsync().GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    _logger.Error($"Disconnection of VmWare client '{address}' failed with error: {e}");
                }

                // The bare rethrow keeps the original exception, so HandleVimFaults can still map
                // it to a connection error.
                throw;
            }

            // The client is stored only after every check has passed, so a failed Connect leaves
            // _client as it was; _address, however, is already set.
            ConnectedClient = client;
            _updatesHandler = new VmWareUpdatesHandler(ConnectedClient, _logger);
        });
    }

    public void Disconnect()
    {
        try
        {
            // When not connected, the ConnectedClient getter throws InvalidOperationException and
            // the catch logs it. A second Disconnect, or Dispose after Disconnect, therefore does
            // not throw.
            ConnectedClient.DisconnectAsync().GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            _logger.Error($"Disconnection of VmWare client '{_address}' failed with error: {e}");
        }

        // _updatesHandler is kept, but GetUpdates still fails first on ConnectedClient.
        ConnectedClient = null!;
        _address = null;
    }

    public IReadOnlyCollection<InventoryObject> GetInventoryObjects()
    {
        var connectedClient = ConnectedClient;
        // The view covers exactly the types named in InventoryObjectsPropertySpec.
        var objectTypes = InventoryObjectsPropertySpec.Value.Select(x => x.type).ToArray();
        var view = VmWareCommon.CreateEntitiesView(connectedClient, objectTypes, _logger);

        ObjectContent[]? objectContents = null;

        try
        {
            _logger.Debug($"Retrieving objects through the view...");
            objectContents = connectedClient.RetrievePropertiesChunked(
                VmWareCommon.CreateEntitiesPropertyFilterSpec(view, InventoryObjectsPropertySpec.Value.ToArray()),
                _logger);
        }
        finally
        {
            // This runs even when retrieval throws; an exception thrown while destroying the view
            // replaces any retrieval exception.
            _logger.Debug("Destroying the container view...");
            connectedClient.DestroyViewAsync(view.Reference).GetAwaiter().GetResult();
        }

        // The root folder is added first as a Datacenter-type object built from the service
        // content.
        var result = new List<InventoryObject> {GetRootObject()};

        // Null entries, and objects that ToInventoryObject turns into null, are left out.
        foreach (var inventoryObject in objectContents.Select(x => x?.ToInventoryObject(_logger)))
        {
            if (inventoryObject != null)
            {
                result.Add(inventoryObject);
            }
        }

        return result;
    }

    /// <summary>
    /// The changes since the last call, read by the updates handler that Connect made.
    /// </summary>
    public IReadOnlyCollection<Update> GetUpdates()
    {
        // Raises the not-connected InvalidOperationException before the handler is touched; that
        // exception is not in HandleVimFaults' catch list, so it passes through.
        _ = ConnectedClient;
        return HandleVimFaults(() => _updatesHandler!.GetUpdates().ToArray());
    }

    public void Dispose()
    {
        Disconnect();
    }

    private InventoryObject GetRootObject()
    {
        var connectedClient = ConnectedClient;
        return new InventoryObject
        {
            Id = connectedClient.ServiceContent.rootFolder.Value,
            Type = InventoryObjectType.Datacenter,
            Properties =
            {
                {PropertyKey.Address, _address.AsString},
                {PropertyKey.Name, connectedClient.ServiceContent.about.fullName}
            }
        };
    }

    private void CheckApiVersion(IVimConnector client)
    {
        // Example: '6.7.3' parses and passes, and '4.1' fails with ServerError. A string that
        // Version.TryParse rejects, such as '7', is only logged, and the connection continues.
        var versionString = client.ServiceContent.about.apiVersion;
        _logger.Debug($"API version is '{versionString}'");

        if (!Version.TryParse(versionString, out var version))
        {
            _logger.Error("Unable to parse the API version string, the version check will be skipped");
            return;
        }

        if (version < MinimumApiVersion)
        {
            _logger.Warn($"API version must be {MinimumApiVersion} or higher");
            throw new VirtualizationServiceFacadeException(ConnectionError.ServerError);
        }
    }

    private void CheckPermissions(IVimConnector client)
    {
        _logger.Debug($"Checking permissions...");
        var userHasEnoughPermissions = client.HasEnoughPrivilegesOnEntity(ReadOnlyPrivileges, _logger);

        if (!userHasEnoughPermissions)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied);
        }
    }

    /// <summary>
    /// The specific fault types are caught before the filtered FaultException clause and
    /// VimException. An exception that matches none of these passes through unchanged.
    /// </summary>
    private T HandleVimFaults<T>(Func<T> func)
    {
        try
        {
            return func.Invoke();
        }
        catch (VimSecurityNegotiationException e)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.InvalidCertificate, e);
        }
        catch (InvalidLoginFaultException e)
        {
            _logger.Warn("Failed to authenticate");
            throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, e);
        }
        catch (RuntimeFaultException e)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, e);
        }
        catch (FaultException e) when (e is NoPermissionFaultException or SecurityErrorFaultException)
        {
            _logger.Warn("The current user doesn't have enough privileges");
            throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, e);
        }
        catch (VimException e)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.NetworkError, e);
        }
    }

    /// <summary>
    /// Adapts an action to the generic overload by returning a dummy 0.
    /// </summary>
    private void HandleVimFaults(Action action)
    {
        HandleVimFaults<int>(() =>
        {
            action.Invoke();
            return 0;
        });
    }
}
