/*
 * Connects to a libvirt host over SSH and presents it as inventory objects: one root, one host
 * under it, and one virtual machine for each domain that virsh lists. Connect must succeed before
 * GetInventoryObjects or GetUpdates is used. It opens the SSH client, gathers HostInfo, checks the
 * virsh version and builds the root and host objects that those calls clone. Connect and
 * GetInventoryObjects run through HandleExceptions, which turns SSH, socket and command failures
 * into VirtualizationServiceFacadeException with a ConnectionError category. Disconnect, which
 * Dispose also calls, releases the client and clears the connection state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Ssh;
using Renci.SshNet.Common;
using Renci.SshNet.Messages.Transport;

namespace Daldario.Virtualization.Libvirt
{
    public sealed class LibvirtServiceFacade :
        Interfaces.IVirtualizationServiceFacade
    {
        private const string VirshPrefix = "virsh -c qemu:///system -r";
        private static readonly Version MinimumVirshVersion = new Version(0, 0, 1);
        
        private readonly IComponentLogger _logger;
        private readonly InventoryUpdatesHandler _inventoryUpdatesHandler;
        private SshClientEx _sshClient;
        private InventoryObject _root;
        private InventoryObject _host;
        private ServiceAddress _address;
        private string _version;
        private string _osVersion;

        #region Initialization

        public LibvirtServiceFacade(IComponentLogger parentLogger)
        {
            _logger = parentLogger.CreateChildLogger(GetType());
            _inventoryUpdatesHandler = new InventoryUpdatesHandler();
        }

        public VirtualizationServiceInfo ServiceInfo =>
            new VirtualizationServiceInfo
            {
                Name = "KVM",
                Version = _version,
                OsEdition = _osVersion
            };

        public void Connect(ServiceAddress address, string username, string password)
        {
            _address = address;
            // If ConnectImpl fails part way, Dispose releases any SSH client it already opened
            // before the exception is rethrown to HandleExceptions for translation.
            HandleExceptions(() =>
            {
                try
                {
                    ConnectImpl(address, username, password);
                }
                catch
                {
                    Dispose();
                    throw;
                }
            });
        }

        public void Disconnect()
        {
            if (_sshClient != null)
            {
                Trace("Disposing the SSH client...");
                _sshClient.Dispose();
                _sshClient = null;
            }

            _version = null;
            _root = null;
            _host = null;
        }

        /// <summary>
        /// Relies on _root and _host set by Connect; without a connection, the Clone call fails and
        /// the error comes out as a ServerError.
        /// </summary>
        public IReadOnlyCollection<InventoryObject> GetInventoryObjects() => HandleExceptions(() =>
        {
            var inventoryObjects = new List<InventoryObject>
                {
                    _root.Clone(),
                    _host.Clone()
                };
            // The shell loop prints each domain's UUID followed by its name, so the lines
            // alternate between id and name. Example: two domains give four lines, read as pairs
            // (0,1) and (2,3); an odd trailing line is dropped by the integer division below.
            var lines = _sshClient
                .RunCommand($"for x in `{VirshPrefix} list --all --uuid`; do  echo $x;  {VirshPrefix} domname $x;done")
                .GetResultOrThrow()
                .Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
            
            for (var i = 0; i < lines.Length / 2; i++)
            {
                var id = lines[i * 2];
                var name = lines[i * 2 + 1];
                // Virtual machines are keyed by UUID and hang under the host object, not the root.
                inventoryObjects.Add(new InventoryObject
                {
                    Id = id,
                    Type = InventoryObjectType.VirtualMachine,
                    ParentId = _host.Id,
                    Properties =
                    {
                        {PropertyKey.Name, name},
                        {PropertyKey.Uuid, id},
                    }
                });
            }
            
            return inventoryObjects;
        });

        public IReadOnlyCollection<Update> GetUpdates()
        {
            var inventoryObjects = GetInventoryObjects();
            // On the first call, the handler is seeded with the snapshot just read, and that same
            // snapshot is then passed to GetUpdates.
            if (!_inventoryUpdatesHandler.IsInitialized)
            {
                Trace("Initializing InventoryUpdatesHandler...");
                _inventoryUpdatesHandler.Initialize(inventoryObjects);
            }
            return _inventoryUpdatesHandler.GetUpdates(inventoryObjects);
        }

        public void Dispose() => Disconnect();

        #endregion

        #region Technical

        private void ConnectImpl(ServiceAddress address, string username, string password)
        {
            var host = address.Host.ToString();
            // The SSH port is used when the address carries no port of its own.
            var port = address.Port.ValueOr(ServicePort.SshPort).AsInt;
            _sshClient = SshClientEx.CreateAuthenticated(host, port, username, password, _logger);
            _sshClient.RunCommand("LC_ALL=\"C\"");
            
            // All host queries run before any inventory object exists, so a failed query or
            // version check leaves _root and _host unset, and Connect's catch then disposes the
            // client.
            var hostInfo = HostInfo.QueryOverSsh(_sshClient, _logger);
            _logger.Debug($"HostInfo: {hostInfo}");
            CheckVersion(hostInfo);
            _version = hostInfo.VirshVersion.ToString();
            _osVersion = hostInfo.OsName;

            _root = new InventoryObject
            {
                Id = "libvirt_root",
                Type = InventoryObjectType.Root,
                Properties =
                {
                    {PropertyKey.Address, address.Host.ToString()},
                    {PropertyKey.OsVersion, _osVersion}
                }
            };
            // The host's id is its uname -n name, which VM objects use as ParentId; its Address
            // holds the full address text, while the root's Address holds only the host part.
            _host = new InventoryObject
            {
                Id = hostInfo.Hostname,
                Type = InventoryObjectType.Host,
                ParentId = _root.Id,
                Properties =
                {
                    {PropertyKey.Address, address.ToString()},
                    {PropertyKey.NumberOfCores, hostInfo.NumberOfCores.ToString()},
                    {PropertyKey.NumberOfProcessors, hostInfo.NumberOfProcessors.ToString()}
                }
            };
        }

        private void CheckVersion(HostInfo hostInfo)
        {
            // Version compares component by component. The exception thrown here passes through
            // Connect's catch, then reaches the Exception clause of HandleExceptions and is
            // wrapped again as a ServerError.
            if (hostInfo.VirshVersion < MinimumVirshVersion)
            {
                Warn($"The virsh version must be '{MinimumVirshVersion}' or higher");
                throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, null);
            }
        }
        
        private T HandleExceptions<T>(Func<T> func)
        {
            // Catch clauses are tried from top to bottom, so the filtered SshCommandException
            // clause must come before the unfiltered one; the final Exception clause catches
            // everything else, including exceptions that are already of the facade's own type.
            try
            {
                return func.Invoke();
            }
            catch (SshAuthenticationException e)
            {
                throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, e);
            }
            catch (SocketException e)
            {
                throw new VirtualizationServiceFacadeException(ConnectionError.NetworkError, e);
            }
            catch (SshConnectionException e)
            {
                Warn(
                    $"Connection error, " +
                    $"disconnectReason='{e.DisconnectReason}', " +
                    $"message='{e.Message}'");
                // A failed key exchange is reported as AccessDenied; any other disconnect reason
                // counts as a network failure.
                throw new VirtualizationServiceFacadeException(
                    e.DisconnectReason == DisconnectReason.KeyExchangeFailed
                        ? ConnectionError.AccessDenied
                        : ConnectionError.NetworkError, e);
            }
            catch (SshOperationTimeoutException e)
            {
                Warn("An SSH operation timed out");
                throw new VirtualizationServiceFacadeException(ConnectionError.NetworkError, e);
            }
            catch (PseudoTtyRequiredException e)
            {
                Warn("You must disable the sudo requiretty option");
                throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, e);
            }
            catch (UserNotSudoerException e)
            {
                Warn("The user is not in the sudoers file");
                throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, e);
            }
            catch (SshCommandException e) when (e.CommandResult.ErrorStreamOutput.Contains("Permission denied"))
            {
                // Command failures whose stderr mentions 'Permission denied' map to AccessDenied;
                // all other command failures fall to the next clause and become ServerError.
                Warn($"Permission denied when executing the command '{e.CommandResult.Command}', " +
                     $"errorOutput='{e.CommandResult.ErrorStreamOutput}'");
                throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, e);
            }
            catch (SshCommandException e)
            {
                Warn($"Unable to execute the command '{e.CommandResult.Command}', " +
                     $"errorOutput='{e.CommandResult.ErrorStreamOutput}'");
                throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, e);
            }
            catch (Exception e)
            {
                throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, e);
            }
        }

        /// <summary>
        /// Wraps a void action for the generic overload by returning a dummy 0, so both overloads
        /// share one set of catch clauses.
        /// </summary>
        private void HandleExceptions(Action action) => HandleExceptions<int>(() =>
        {
            action.Invoke();
            return 0;
        });

        
        #endregion
        
        /// <summary>
        /// _address is null until Connect runs, so the null-conditional passes null instead of
        /// throwing.
        /// </summary>
        private void Warn(string message) => VirtualizationServiceFacadeLogger.Warn(_logger, "Libvirt", _address?.ToString(), message, null);

        private void Trace(string message) => VirtualizationServiceFacadeLogger.Trace(_logger, "Libvirt", _address?.ToString(), message, null);
    }
}
