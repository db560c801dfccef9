/*
 * Adapts a Proxmox server to the virtualization facade. Connect builds the client, rejects servers
 * below MinimumVersion, stores the version and seeds the inventory update tracker. Inventory is
 * rebuilt from scratch on each call as a flat list of the root, then each node followed by its
 * QEMU machines, linked through ParentId, and GetUpdates compares a fresh snapshot against the
 * tracker. Connect and GetInventoryObjects run inside HandleExceptions, which turns client, TLS
 * and socket failures into VirtualizationServiceFacadeException with a ConnectionError code. The
 * other calls use the client and address that Connect sets.
 */
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.VIIS.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using Common;
using Daldario.Virtualization.Proxmox.Dto;
using Version = System.Version;

namespace Daldario.Virtualization.Proxmox;

public sealed class ProxmoxServiceFacade : IVirtualizationServiceFacade, IDisposable
{
    /// <summary>
    /// Internal and assignable, so code in this assembly can swap in another client, and the
    /// default passes the address string to HttpProxmoxClient.
    /// </summary>
    internal static Func<ServiceAddress, string, string, IComponentLogger, IProxmoxClient>
        ClientFactory = (address, username, password, logger) =>
            new HttpProxmoxClient(address.ToString(), username, password, logger);

    // https://pve.proxmox.com/wiki/Roadmap
    private static readonly Version MinimumVersion = new(6, 3);
    /// <summary>
    /// Realm appended to usernames given without one.
    /// </summary>
    private const string DefaultRealm = "pam";

    private readonly IComponentLogger _logger;
    /// <summary>
    /// Keeps the inventory snapshot between calls. Connect seeds it, and GetUpdates seeds it if it
    /// is still uninitialized.
    /// </summary>
    private readonly InventoryUpdatesHandler _inventoryUpdatesHandler = new();
    private IProxmoxClient _proxmoxClient;
    private ServiceAddress _address;
    /// <summary>
    /// _version is set from /version during Connect. _osVersion is overwritten by every node
    /// visited in GetHosts, so it ends as the last node's kernel version.
    /// </summary>
    private string? _version;
    private string? _osVersion;

    public ProxmoxServiceFacade(IComponentLogger parentLogger)
    {
        _logger = parentLogger.CreateChildLogger(GetType());
    }

    /// <summary>
    /// Built fresh on each read, so its fields are null before Connect and Version is null again
    /// after Disconnect.
    /// </summary>
    public VirtualizationServiceInfo ServiceInfo => new()
    {
        Name = "ProxMox",
        Version = _version,
        OsEdition = _osVersion
    };

    public void Connect(ServiceAddress address, string username, string password)
    {
        HandleExceptions(() =>
        {
            // A port missing from the address falls back to ServicePort.DefaultProxmoxPort.
            _address = new ServiceAddress(address.Host, address.Port.ValueOr(ServicePort.DefaultProxmoxPort));
            // A name without a realm gets the default one: "root" becomes "root@pam", while
            // "root@pve" is kept as is.
            if (!username.Contains("@"))
            {
                username += $"@{DefaultRealm}";
            }

            _proxmoxClient = ClientFactory(_address, username, password, _logger);

            // The version is checked before any inventory is fetched, so an old server fails with
            // ServerError.
            CheckVersion();
            SetVirtualizationServiceVersion();

            var inventory = GetInventoryObjects();
            _inventoryUpdatesHandler.Initialize(inventory);
        });
    }

    public IReadOnlyCollection<InventoryObject> GetInventoryObjects()
    {
        // GetHosts and GetVirtualMachines are lazy iterators, so their HTTP calls run here during
        // enumeration, inside the try block of HandleExceptions.
        return HandleExceptions(() =>
        {
            var rootInventoryObject = GetRootObject();
            var inventory = new List<InventoryObject> { rootInventoryObject };
            // Produces root, node A, A's machines, node B, B's machines, and so on.
            foreach (var host in GetHosts(rootInventoryObject))
            {
                inventory.Add(host);

                var vms = GetVirtualMachines(host.Id);
                inventory.AddRange(vms);
            }

            return inventory;
        });
    }

    /// <summary>
    /// Gets the diffs between the previous inventory and the actual one.
    /// </summary>
    /// <returns>The list of updates.</returns>
    /// <exception cref="VirtualizationServiceFacadeException">Thrown on errors.</exception>
    public IReadOnlyCollection<Update> GetUpdates()
    {
        // GetInventoryObjects already maps failures, so this method needs no HandleExceptions of
        // its own.
        var inventory = GetInventoryObjects();
        // If Connect never seeded the tracker, the current snapshot seeds it and is then compared
        // against itself.
        if (!_inventoryUpdatesHandler.IsInitialized)
        {
            _inventoryUpdatesHandler.Initialize(inventory);
            Trace("InventoryUpdatesHandler initialized");
        }

        return _inventoryUpdatesHandler.GetUpdates(inventory);
    }

    public void Disconnect()
    {
        // Once the client is null, further calls only clear _version again. _osVersion and the
        // tracker keep their values.
        if (_proxmoxClient != null)
        {
            _proxmoxClient.Dispose();
            _proxmoxClient = null;
        }

        _version = null;
    }

    public void Dispose()
    {
        Disconnect();
    }

    private InventoryObject GetRootObject()
    {
        VersionDto version = _proxmoxClient.Get<VersionDto>("/version");
        // Example: version "7.4", release "3" and repoid "r1" give "pve-manager/7.4-3/r1".
        string osVersion = $"pve-manager/{version.Version}-{version.Release}/{version.Repoid}";

        var rootObject = new InventoryObject
        {
            Id = "proxmox_root",
            Type = InventoryObjectType.Root,
            Properties =
            {
                [PropertyKey.Address] = _address.Host.ToString(),
                [PropertyKey.InfrastructureVersion] = osVersion
            }
        };

        return rootObject;
    }

    private IEnumerable<InventoryObject> GetHosts(InventoryObject rootObject)
    {
        Trace("Retrieving hosts...");
        // Each node costs two more requests, status and network, made only as the caller
        // enumerates.
        NodeDto[] nodes = _proxmoxClient.Get<NodeDto[]>("/nodes");
        foreach (var node in nodes)
        {
            Trace($"Host: id='{node.Id}', nodeName='{node.NodeName}'");
                
            var nodeStatus = _proxmoxClient.Get<NodeStatusDto>($"/nodes/{node.NodeName}/status");
            _osVersion = nodeStatus.KVersion;
            int? cores = nodeStatus.CpuInfo?.Cores;
            int? sockets = nodeStatus.CpuInfo?.Sockets;

            Trace($"Status: cores={cores}, sockets={sockets}");

            var networkInterfaces = _proxmoxClient.Get<NodeNetworkInterfaceDto[]>($"/nodes/{node.NodeName}/network");
            foreach (var networkInterface in networkInterfaces)
            {
                Trace($"Network interface: address='{networkInterface.Address}', " +
                      $"type='{networkInterface.Type}', " +
                      $"active={networkInterface.Active}");
            }

            // Address is taken from the first interface with a non-null address. A node with none
            // makes First throw InvalidOperationException, which HandleExceptions reports as
            // ServerError. The node name serves as Id, as the parent id of its machines and as
            // their path segment.
            var hostObject = new InventoryObject
            {
                Id = node.NodeName,
                Type = InventoryObjectType.Host,
                ParentId = rootObject.Id,
                Properties =
                {
                    [PropertyKey.Address] = networkInterfaces.First(iface => iface.Address != null).Address,
                    [PropertyKey.NumberOfProcessors] = Utils.GetPositiveValueOrDefault(sockets, 1, 1).ToString(),
                    [PropertyKey.NumberOfCores] = Utils.GetPositiveValueOrDefault(cores, 1, 1).ToString(),
                    [PropertyKey.OsVersion] = _osVersion,
                    [PropertyKey.InfrastructureVersion] = nodeStatus.PveVersion,
                }
            };

            yield return hostObject;
        }
    }

    private IEnumerable<InventoryObject> GetVirtualMachines(string hostId)
    {
        Trace($"Retrieving virtual machines on host with id='{hostId}'...");
        // Each listed machine needs a further config request for its UUID.
        var vms = _proxmoxClient.Get<VirtualMachineStatusDto[]>($"/nodes/{hostId}/qemu");
        foreach (var vm in vms)
        {
            long vmId = vm.VmId;
            Trace($"Virtual machine: id='{vmId}'");
            string biosUuid = GetBiosUuid(hostId, vmId);
            // A machine without a readable UUID is left out of this snapshot instead of failing
            // the whole inventory.
            if (biosUuid == null)
            {
                Warn($"Unable to retrieve the BIOS UUID for '{hostId}/{vmId}'");
                continue;
            }

            // Joins node and machine id, so node "n1" with machine 100 gives "n1/100".
            var vmObject = new InventoryObject
            {
                Id = $"{hostId}/{vmId}",
                Type = InventoryObjectType.VirtualMachine,
                ParentId = hostId,
                Properties =
                {
                    [PropertyKey.Name] = vm.Name,
                    [PropertyKey.Uuid] = biosUuid
                }
            };

            yield return vmObject;
        }
    }

    private void CheckVersion()
    {
        Trace("Checking Proxmox version...");
        var versionInfo = _proxmoxClient.Get<VersionDto>("/version");
        // Compares Release, not Version, against 6.3: "6.2" throws, while "6.3" and "7.0" pass. A
        // release that Version.TryParse rejects, such as the single number "7" or plain text,
        // skips the check entirely.
        var versionStr = versionInfo.Release;
        if (System.Version.TryParse(versionStr, out Version version))
        {
            if (version < MinimumVersion)
            {
                Warn($"The version must be '{MinimumVersion}' or higher.");
                // HandleExceptions rethrows this exception unchanged, so the caller sees
                // ServerError.
                throw new VirtualizationServiceFacadeException(ConnectionError.ServerError);
            }
        }
    }

    private void SetVirtualizationServiceVersion()
    {
        Trace("Settings Proxmox version...");
        // Makes a second /version request and stores Version, whereas CheckVersion looked at
        // Release.
        var versionInfo = _proxmoxClient.Get<VersionDto>("/version");
        _version = versionInfo.Version;
    }

    private string? GetBiosUuid(string hostId, long vmId)
    {
        var vmInfo = _proxmoxClient.Get<VirtualMachineConfigDto>($"/nodes/{hostId}/qemu/{vmId}/config");
        // A null or empty smbios1 yields null, and the caller then skips the machine.
        if (string.IsNullOrEmpty(vmInfo.Smbios1))
        {
            Warn($"The smbios1 field is not filled for '{hostId}/{vmId}', " +
                        "this might happen if the virtual machine is being created or cloned");
            return null;
        }

        Trace($"VirtualMachineConfigDto.Smbios1='{vmInfo.Smbios1}'");

        // Reads comma-separated key=value pairs, so "uuid=u1,serial=s1" gives "u1". Parts with no
        // '=' or with more than one are ignored, and the key must equal "uuid" exactly, case
        // included.
        string[] components = vmInfo.Smbios1.Split(',');
        foreach (string component in components)
        {
            // Both sides are trimmed, so " uuid = u1 " still matches with value "u1".
            string[] keyValuePair = component.Split('=').Select(x => x.Trim()).ToArray();
            if (keyValuePair.Length == 2)
            {
                string key = keyValuePair[0];
                string value = keyValuePair[1];
                switch (key)
                {
                    case "uuid":
                        return value;
                }
            }
        }

        // Reached when smbios1 holds no usable uuid pair.
        Warn($"The UUID value is not defined for '{hostId}/{vmId}'");
        return null;
    }

    /// <summary>
    /// Maps client failures to connection errors: login or privilege failures become
    /// AccessDenied, TLS failures become InvalidCertificate, socket errors become
    /// NetworkError, and anything else becomes ServerError.
    /// </summary>
    private T HandleExceptions<T>(Func<T> func)
    {
        // Catch order matters here. The VirtualizationServiceFacadeException clause comes before
        // the generic one, so codes raised inside, such as the one from CheckVersion, are not
        // rewrapped as ServerError. An HttpRequestException with any other inner exception, such
        // as a failed status check, falls through to ServerError.
        try
        {
            return func();
        }
        catch (ProxmoxAuthenticationException authenticationException)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, authenticationException);
        }
        catch (ProxmoxNoPermissionsException noPermissionsException)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, noPermissionsException);
        }
        catch (HttpRequestException rqEx) when (rqEx.InnerException is AuthenticationException)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.InvalidCertificate, rqEx);
        }
        catch (HttpRequestException rqEx) when (rqEx.InnerException is SocketException)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.NetworkError, rqEx);
        }
        catch (VirtualizationServiceFacadeException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, ex);
        }
    }

    private void HandleExceptions(Action action)
    {
        // Wraps the action in a Func with a dummy return value, so both overloads share one
        // exception mapping.
        HandleExceptions(() => { action(); return 0; });
    }

    private void Warn(string message)
    {
        // Logs with the current _address, which Connect sets.
        VirtualizationServiceFacadeLogger.Warn(_logger, "Proxmox", _address.ToString(), message);
    }

    private void Trace(string message)
    {
        VirtualizationServiceFacadeLogger.Trace(_logger, "Proxmox", _address.ToString(), message);
    }
}
