/*
 * Keeps one connection to a hypervisor-backed infrastructure and serves its inventory tree once
 * connected. ConnectAsync marks the infrastructure Connecting and runs ConnectImpl on a pool task.
 * ConnectImpl builds a hypervisor session for the infrastructure type, connects it and its managed
 * hosts, then records Connected together with any connection details. Any failure on that task
 * goes through HandleExceptions, which disconnects, stores a problem code on ConnectionInfo and
 * throws InfrastructureConnectionException out of the task. One ReaderWriterLockSlim guards
 * ConnectionInfo, the session and the cached inventory root: callers take an upgradeable read lock
 * and upgrade to write only to change state. Inventory lookups require Connected status and build
 * the root adapter on first use.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CertificateHelper.Interfaces;
using Common.Extensions;
using Configuration;
using Daldario.Synchronization;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.Libvirt;
using Daldario.Viis.Hypervisors.Libvirt.Extensions;
using Daldario.Viis.Hypervisors.OpenStack;
using Daldario.Viis.Hypervisors.OpenStack.Extensions;
using Daldario.Viis.Hypervisors.OpenStack.Settings;
using Daldario.Viis.Hypervisors.Proxmox;
using Daldario.Viis.Hypervisors.Proxmox.Extensions;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.OpenStack;
using Daldario.Virtualization3.Core.InventoryAdapters;
using Daldario.Virtualization3.Core.InventoryAdapters.OpenStack;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Exceptions;
using Daldario.Virtualization3.Interfaces.Models.Extensions;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Viis.Hypervisors.FusionCompute;
using Daldario.Viis.Hypervisors.Xen;
using Daldario.Viis.Hypervisors.Virtuozzo;
using Daldario.Viis.Hypervisors.VmWare;
using Daldario.Viis.Hypervisors.Nutanix;
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Virtualization3.Core
{
    /// <summary>
    /// Every status change assigns a new ConnectionInfo object instead of editing the current one,
    /// so a reader holds either the old status or the new one as a whole.
    /// </summary>
    [SvmManagementLogTarget]
    public class Infrastructure : IInfrastructure
    {
        private readonly ICertificateValidator _certificateValidator;
        private readonly IConfigDataProvider _configDataProvider;
        private readonly IComponentLogger _logger;
        private readonly ISshClientFactory _sshClientFactory;
        /// <summary>
        /// Held in upgradeable-read mode by ConnectAsync, ConnectImpl and the inventory lookups,
        /// and in write mode by Disconnect and by every upgrade that changes state.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Assigned by ConnectImpl and set back to null by Disconnect; the inventory adapters are
        /// built over it.
        /// </summary>
        private IVirtualInfrastructureEx _hypervisor;
        /// <summary>
        /// Built lazily by GetInventoryRoot and dropped by Disconnect, so a reconnect builds a
        /// fresh tree over the new session.
        /// </summary>
        private IInventoryObject _rootInventoryObject;

        // Sequentially execute connection operations on a infrastructure
        private Task _connectionTask = Task.CompletedTask;

        /// <summary>
        /// Whatever ConnectionInfo the caller passes in is replaced with Disconnected/NoError,
        /// which is the only state in which ConnectAsync starts a connection; the logger is a child
        /// keyed by the infrastructure Id.
        /// </summary>
        public Infrastructure(
            InfrastructureInfo infrastructureInfo,
            ICertificateValidator certificateValidator,
            ISshClientFactory sshClientFactory,
            IConfigDataProvider configDataProvider,
            IComponentLogger parentComponentLogger)
        {
            InfrastructureInfo = infrastructureInfo;
            InfrastructureInfo.ConnectionInfo = new ConnectionInfo(ConnectionStatus.Disconnected, ConnectionProblemCode.NoError);
            _certificateValidator = certificateValidator;
            _sshClientFactory = sshClientFactory;
            _configDataProvider = configDataProvider;
            _logger = parentComponentLogger.CreateChildLogger(GetType(), InfrastructureInfo.Id.ToString());
        }

        /// <summary>
        /// ConnectionInfo and Name on this object are rewritten by the connect, disconnect and
        /// failure paths below.
        /// </summary>
        public InfrastructureInfo InfrastructureInfo { get; set; }

        /// <summary>
        /// Starts at most one connection at a time and returns the task doing it; connection errors
        /// surface when that task is awaited, as InfrastructureConnectionException.
        /// </summary>
        public Task ConnectAsync()
        {
            using (var upgradableReadLock = new UpgradeableReadLocker(_lock))
            {
                // A call made while Connecting or Connected gets the current task back instead of
                // a new attempt, e.g. a second call during connect awaits the same outcome as the
                // first.
                if (InfrastructureInfo.ConnectionInfo.ConnectionStatus != ConnectionStatus.Disconnected)
                {
                    _logger.Warn(
                        $"Cannot connect to infrastructure, current connection state is {InfrastructureInfo.ConnectionInfo.ConnectionStatus}"
                    );

                    return _connectionTask;
                }

                // Status can already read Disconnected while the previous task is still running,
                // because Disconnect may run during a connect and HandleExceptions disconnects
                // before its task finishes.
                if (!_connectionTask.IsCompleted)
                {
                    _logger.Warn("Infrastructure: Another connection operation in progress in ConnectAsync.");
                    return _connectionTask;
                }

                using (upgradableReadLock.EnterWriteLock())
                {
                    // Set under the write lock before the task starts, so any concurrent
                    // ConnectAsync sees a status other than Disconnected and returns early.
                    InfrastructureInfo.ConnectionInfo = new ConnectionInfo(ConnectionStatus.Connecting, ConnectionProblemCode.NoError);

                    // The work runs on the pool; ConnectImpl takes its own upgradeable lock there
                    // and waits until this method has released the lock.
                    return _connectionTask = Task.Run(() => { HandleExceptions(ConnectImpl); });
                }
            }
        }

        /// <summary>
        /// Tears down the session and cached inventory and resets status to Disconnected/NoError;
        /// an error from the hypervisor's Disconnect is logged at Info and does not stop the reset.
        /// </summary>
        public void Disconnect()
        {
            using (new WriteLocker(_lock))
            {
                // Calls Disconnect on the current session, if one is set, and keeps any error from
                // leaving this method.
                Common.Utils.CallNoThrow(() => { _hypervisor?.Disconnect(); }, e => { _logger.Info(e, "Failed to disconnect hypervisor"); });

                InfrastructureInfo.ConnectionInfo = new ConnectionInfo(ConnectionStatus.Disconnected, ConnectionProblemCode.NoError);
                _rootInventoryObject = null;
                _hypervisor = null;
            }
        }

        /// <summary>
        /// Throws InfrastructureNotConnectedException unless status is Connected; the held lock is
        /// passed down so the private overload can upgrade it to build the root.
        /// </summary>
        public IInventoryObject GetInventoryRoot()
        {
            using (var upgradableReadLock = new UpgradeableReadLocker(_lock))
            {
                return GetInventoryRoot(upgradableReadLock);
            }
        }

        /// <summary>
        /// Searches the whole tree under one upgradeable lock, so the root cannot be cleared by
        /// Disconnect mid-search.
        /// </summary>
        public IInventoryObject GetInventoryObject(string objectId)
        {
            using (var upgradableReadLock = new UpgradeableReadLocker(_lock))
            {
                var root = GetInventoryRoot(upgradableReadLock);

                // Location nodes are searched across the whole tree before any VM is checked.
                var inventoryObject = FindObject(root, objectId);
                if (inventoryObject == null)
                {
                    throw new InventoryObjectNotFoundException(objectId);
                }

                return inventoryObject;
            }
        }

        /// <summary>
        /// Any exception, including not-connected and not-found, is logged at Info and reported as
        /// false with a null result.
        /// </summary>
        public bool TryGetInventoryObject(string objectId, out IInventoryObject inventoryObject)
        {
            try
            {
                inventoryObject = GetInventoryObject(objectId);
                return true;
            }
            catch (Exception e)
            {
                _logger.Info(e, $"TryGetInventoryObject: cannot find inventory object with id: {objectId}");
                inventoryObject = null;
                return false;
            }
        }

        /// <summary>
        /// Session creation and connection run under an upgradeable read lock only; the write lock
        /// is taken just to publish Connected. If anything throws, the using releases the lock
        /// before HandleExceptions calls Disconnect, which needs the write lock.
        /// </summary>
        private void ConnectImpl()
        {
            using var upgradableReadLock = new UpgradeableReadLocker(_lock);
            // Address, hypervisor type and the account's domain, name and password form the
            // settings every session type is built from.
            var connectionSettings = new VirtualInfrastructureConnectionSettings(
                InfrastructureInfo.Address,
                Converters.ToHypervisorType(InfrastructureInfo.Type),
                new CredentialSettings(InfrastructureInfo.Account.Domain, InfrastructureInfo.Account.Name, InfrastructureInfo.Account.Password)
            );

            _hypervisor = CreateHypervisor(connectionSettings);
            // Connect is called only for a session that does not already report itself connected.
            if (!_hypervisor.IsConnected)
            {
                _hypervisor.Connect();
            }

            // Managed hosts are connected before status turns Connected, so a host failure fails
            // the whole connect.
            ConnectManagedHostsForInfrastructure(_hypervisor);

            using (upgradableReadLock.EnterWriteLock())
            {
                // Details are non-null only for the OpenStack types; the infrastructure takes its
                // display name from the session.
                InfrastructureInfo.ConnectionInfo = new ConnectionInfo(ConnectionStatus.Connected, ConnectionProblemCode.NoError, CreateConnectionDetails(_hypervisor));
                InfrastructureInfo.Name = _hypervisor.Name;
            }
        }

        /// <summary>
        /// Chooses the session class from InfrastructureInfo.Type; several types share one class,
        /// e.g. Xen and NumaVServer both produce XenHypervisor. An unlisted type throws
        /// NotSupportedException, which ConvertAndThrow reports as UnknownError.
        /// </summary>
        private IVirtualInfrastructureEx CreateHypervisor(VirtualInfrastructureConnectionSettings connectionSettings)
        {
            switch (InfrastructureInfo.Type)
            {
                case InfrastructureType.Xen:
                case InfrastructureType.NumaVServer:
                    return new XenHypervisor(connectionSettings, _sshClientFactory, _logger);

                case InfrastructureType.VmWare:
                    return new VCenterSession(connectionSettings, _sshClientFactory, _configDataProvider, _logger);

                case InfrastructureType.Libvirt:
                case InfrastructureType.ALTVirtualizationServer:
                case InfrastructureType.AstraLinux:
                    return LibvirtHypervisor.CreateConnected(connectionSettings.ConvertToLibvirtSpecific(), _sshClientFactory, _logger);

                case InfrastructureType.Proxmox:
                    return ProxmoxHypervisor.CreateConnected(
                        connectionSettings.ConvertToProxmoxSpecific(),
                        _sshClientFactory,
                        _logger
                    );

                case InfrastructureType.Rosplatforma:
                case InfrastructureType.BasisVControl:
                    return new VmsSession(connectionSettings, _sshClientFactory, _logger);

                case InfrastructureType.FusionCompute:
                    return new FcSession(connectionSettings, _sshClientFactory, _configDataProvider, _logger);

                case InfrastructureType.NutanixPrism:
                    return new NutanixSession(connectionSettings, _sshClientFactory, _logger);

                case InfrastructureType.OpenStack:
                case InfrastructureType.VkCloudOpenStack:
                case InfrastructureType.TionixOpenStack:
                    // OpenStack-specific tuning is copied from configuration, including the
                    // supported SVM versions as an array.
                    var openStackSettings = new OpenStackConfigSettings
                    {
                        OpenstackConnectionStatusPeriod = _configDataProvider.HypervisorSpecificSettings.OpenstackSettings.ConnectionStatusPeriod,
                        OpenstackEndpointInterfaceType = _configDataProvider.HypervisorSpecificSettings.OpenstackSettings.EndpointInterfaceType,
                        OpenstackKeystoneApiVersion = _configDataProvider.HypervisorSpecificSettings.OpenstackSettings.KeystoneApiVersion,
                        OpenstackCreateVolumeTimeout = _configDataProvider.HypervisorSpecificSettings.OpenstackSettings.CreateVolumeTimeout,
                        SupportedSvmVersions = _configDataProvider.Svm.SupportedSvmVersions.ToArray()
                    };
                    // The cast assumes that the three OpenStack infrastructures always carry
                    // OpenStackSpecificSettings; any other settings type throws
                    // InvalidCastException here, which HandleExceptions reports as
                    // ConnectionProblemCode.UnknownError.
                    var openStackInfrastructureSetting = (OpenStackSpecificSettings)InfrastructureInfo.SpecificSettings;
                    // Protocol and region from the infrastructure's specific settings are added to
                    // the common connection settings.
                    var openStackConnectionSettings = connectionSettings.ConvertToOpenStackSpecific(
                        openStackInfrastructureSetting.Protocol,
                        openStackInfrastructureSetting.RegionId
                    );
                    return new OpenStackSession(
                        openStackConnectionSettings,
                        openStackSettings,
                        _certificateValidator,
                        _sshClientFactory,
                        _logger
                    );

                default:
                    // The message shows the converted hypervisor type from connectionSettings, not
                    // InfrastructureInfo.Type.
                    throw new NotSupportedException($"Connection to hypervisor of type '{connectionSettings.Type}' is not supported");
            }
        }

        /// <summary>
        /// Walks the managed-host tree depth first, but descends only into hosts it had to connect
        /// itself. Example: for hosts B (already connected) and C (not), C is connected and its own
        /// hosts are visited, while B's hosts are skipped. An exception from any Connect ends the
        /// walk.
        /// </summary>
        private void ConnectManagedHostsForInfrastructure(IVirtualInfrastructureEx infrastructure)
        {
            foreach (var managedHostInfrastructure in infrastructure.ManagedHosts)
            {
                if (!managedHostInfrastructure.IsConnected)
                {
                    managedHostInfrastructure.Connect();
                    ConnectManagedHostsForInfrastructure(managedHostInfrastructure);
                }
            }
        }

        /// <summary>
        /// Returns OpenStack details built from the session's live service statuses, or null for
        /// every other hypervisor type.
        /// </summary>
        private ConnectionDetailsBase CreateConnectionDetails(IVirtualInfrastructureEx infrastructure)
        {
            switch (infrastructure.HypervisorType)
            {
                case Viis.Hypervisors.Core.HypervisorType.OpenStack:
                case Viis.Hypervisors.Core.HypervisorType.VkCloudOpenStack:
                case Viis.Hypervisors.Core.HypervisorType.TionixOpenStack:
                    // Valid because all three OpenStack types are created as OpenStackSession in
                    // CreateHypervisor.
                    var openStackSession = (OpenStackSession)infrastructure;

                    // Statuses are grouped by region, then by service type, keeping one entry per
                    // distinct service address. Example: two compute statuses in region R with the
                    // same address give one compute endpoint under R.
                    var openStackConnectionDetails = new OpenStackConnectionDetails
                    {
                        Regions = openStackSession.GetConnectionStatus()
                            .ServicesConnectionStatuses
                            .GroupBy(serviceConnectionStatus => serviceConnectionStatus.RegionId)
                            .Select(regionToServices => new OpenStackRegion
                            {
                                Id = regionToServices.Key.ToString(),
                                Endpoints = regionToServices.GroupBy(serviceConnectionStatus => serviceConnectionStatus.ServiceType)
                                    .ToDictionary(
                                        typeToService => typeToService.Key,
                                        typeToService => typeToService.DistinctBy(serviceConnectionStatus => serviceConnectionStatus.ServiceAddress)
                                            .SelectNonDefault(serviceConnectionStatus =>
                                            {
                                                // Each address is rebuilt as "host:port" and
                                                // re-parsed into the model's ServiceAddress; a parse
                                                // failure is logged and that entry returns null.
                                                var serviceAddressString = $"{serviceConnectionStatus.ServiceAddress.Host}:{serviceConnectionStatus.ServiceAddress.Port}";
                                                if (ServiceAddress.TryCreate(
                                                        serviceAddressString,
                                                        out var serviceAddress
                                                    ) != ServiceAddressCreationStatus.NoError)
                                                {
                                                    _logger.Warn($"Cannot parse service address: {serviceAddressString}");
                                                    return null;
                                                }

                                                return new InfrastructureService
                                                {
                                                    Address = serviceAddress,
                                                    Protocol = serviceConnectionStatus.Protocol,
                                                    Version = serviceConnectionStatus.ApiVersion,
                                                    ConnectionStatus = serviceConnectionStatus.ConnectionState.ToModel(),
                                                    ProblemCode = serviceConnectionStatus.ConnectionStateReason.ToModel()
                                                };
                                            }).ToArray()
                                    )
                            }).ToArray()
                    };

                    // MissingServices lists each service from ServicesToConnect with no key in the
                    // region's endpoints. Example: services X and Y with only X reported gives
                    // [Y]. A reported type keeps its key even when every address fails to parse.
                    foreach (var region in openStackConnectionDetails.Regions)
                    {
                        region.MissingServices = OpenStackSession.ServicesToConnect.Where(serviceToConnect =>
                                !region.Endpoints.ContainsKey(serviceToConnect)
                            )
                            .ToArray();
                    }

                    return openStackConnectionDetails;

                default:
                    return null;
            }
        }

        /// <summary>
        /// The caller's upgradeable lock must be held. Status is checked first, and the cached root
        /// is returned without upgrading when it already exists.
        /// </summary>
        private IInventoryObject GetInventoryRoot(UpgradeableReadLocker upgradableReadLock)
        {
            if (InfrastructureInfo.ConnectionInfo.ConnectionStatus != ConnectionStatus.Connected)
            {
                throw new InfrastructureNotConnectedException(InfrastructureInfo.Id.ToString());
            }

            if (_rootInventoryObject != null)
            {
                return _rootInventoryObject;
            }

            // The root is checked again after upgrading so it is built once.
            using (upgradableReadLock.EnterWriteLock())
            {
                if (_rootInventoryObject == null)
                {
                    // OpenStack platforms get a dedicated adapter; all other types share
                    // VirtualInfrastructureAdapter.
                    if (InfrastructureInfo.Type.IsOpenStackPlatform())
                    {
                        _rootInventoryObject = OpenStackInfrastructureAdapter.CreateAsRootObject(_hypervisor, InfrastructureInfo.Id.ToString(), _logger);
                    }
                    else
                    {
                        _rootInventoryObject = VirtualInfrastructureAdapter.CreateAsRootObject(_hypervisor, InfrastructureInfo.Id.ToString(), _logger);
                    }
                }

                return _rootInventoryObject;
            }
        }

        /// <summary>
        /// Matches by ordinal, case-sensitive comparison of Id.Id. Locations are tried first, then
        /// VMs, and the first match wins.
        /// </summary>
        private IInventoryObject FindObject(IInventoryObject parentObject, string objectId)
        {
            return FindObjectInLocations(parentObject, objectId) ?? FindObjectInVms(parentObject, objectId);
        }

        /// <summary>
        /// Depth-first over ChildLocations only; matches the node itself or a location below it,
        /// never a VM.
        /// </summary>
        private IInventoryObject FindObjectInLocations(IInventoryObject parentObject, string objectId)
        {
            if (parentObject == null)
            {
                return null;
            }

            if (string.Equals(parentObject.Id.Id, objectId))
            {
                return parentObject;
            }

            foreach (var childLocation in parentObject.ChildLocations.Value)
            {
                var childObject = FindObjectInLocations(childLocation, objectId);
                if (childObject != null)
                {
                    return childObject;
                }
            }

            return null;
        }

        /// <summary>
        /// At each node checks the node, then its direct VMs, then recurses into child locations.
        /// Example: root → location L → VM "v1" is found while visiting L, after root's own VMs.
        /// </summary>
        private IInventoryObject FindObjectInVms(IInventoryObject parentObject, string objectId)
        {
            if (parentObject == null)
            {
                return null;
            }

            if (string.Equals(parentObject.Id.Id, objectId))
            {
                return parentObject;
            }

            foreach (var vm in parentObject.ChildVms.Value)
            {
                if (string.Equals(vm.Id.Id, objectId))
                {
                    return vm;
                }
            }

            foreach (var childLocation in parentObject.ChildLocations.Value)
            {
                var foundVm = FindObjectInVms(childLocation, objectId);
                if (foundVm != null)
                {
                    return foundVm;
                }
            }

            return null;
        }

        /// <summary>
        /// Adapts an Action to the generic overload with a dummy null result.
        /// </summary>
        private void HandleExceptions(Action action)
        {
            HandleExceptions<object>(
                () =>
                {
                    action();
                    return null;
                }
            );
        }

        /// <summary>
        /// Any exception disconnects and is converted into InfrastructureConnectionException.
        /// </summary>
        private T HandleExceptions<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                // Disconnect must come first: it resets ConnectionInfo to NoError, and
                // ConvertAndThrow then replaces that with the real problem code. In the reverse
                // order the failure would be erased.
                Disconnect();
                ConvertAndThrow(e);
                // ConvertAndThrow always throws, so this rethrow only satisfies the compiler's
                // rule that every path returns or throws.
                throw;
            }
        }

        /// <summary>
        /// Stores a Disconnected status with a problem code, then throws
        /// InfrastructureConnectionException carrying that code and the classified exception.
        /// </summary>
        private void ConvertAndThrow(Exception e)
        {
            ConnectionDetailsBase connectionDetails = null;
            // On a Xen primary server failure, the primary address is recorded and the inner
            // exception is classified instead. If there is no inner exception, e becomes null and
            // falls through to UnknownError with a null message.
            var xenConnectionToPrimaryServerException = e as XenConnectionToPrimaryServerException;
            if (xenConnectionToPrimaryServerException != null)
            {
                connectionDetails = new XenConnectionDetails
                {
                    PrimaryServerAddress = xenConnectionToPrimaryServerException.PrimaryServerAddress
                };

                e = xenConnectionToPrimaryServerException.InnerException;
            }

            // A DiagnosticsException carries its own problem code, recommendation and inner
            // problems, and these are copied into the status together with any Xen details.
            var diagnosticsException = e as DiagnosticsException;
            if (diagnosticsException != null)
            {
                InfrastructureInfo.ConnectionInfo = new ConnectionInfo(
                    ConnectionStatus.Disconnected,
                    ToInfrastructureProblemCode(diagnosticsException.Problem),
                    connectionDetails,
                    diagnosticsException.Recommendation.ToString(),
                    diagnosticsException.InnerProblems.Select(x => (object)x).ToArray()
                );
            }
            else
            {
                // Any other exception is UnknownError with its message and no details or inner
                // problems.
                InfrastructureInfo.ConnectionInfo = new ConnectionInfo(
                    ConnectionStatus.Disconnected,
                    ConnectionProblemCode.UnknownError,
                    null,
                    e?.Message,
                    Array.Empty<object>()
                );
            }

            throw new InfrastructureConnectionException(InfrastructureInfo.ConnectionInfo.ProblemCode, e);
        }

        /// <summary>
        /// Example: AuthenticationFailed maps to NetworkProblem, and AgentNotInstalled and
        /// TimeDifference both map to RemoteServerError.
        /// </summary>
        private ConnectionProblemCode ToInfrastructureProblemCode(ProblemCodes problemCode)
        {
            switch (problemCode)
            {
                case ProblemCodes.AgentNotInstalled:
                    return ConnectionProblemCode.RemoteServerError;

                case ProblemCodes.NetworkUnreachable:
                case ProblemCodes.AuthenticationFailed:
                case ProblemCodes.HostUnreachable:
                    return ConnectionProblemCode.NetworkProblem;

                case ProblemCodes.CertificateMismatch:
                case ProblemCodes.CertificateUntrusted:
                    return ConnectionProblemCode.CertificateProblem;

                case ProblemCodes.DiagnosticsFailed:
                    return ConnectionProblemCode.UnknownError;

                case ProblemCodes.TimeDifference:
                    return ConnectionProblemCode.RemoteServerError;

                // Any problem code not listed here, including codes added later, is reported as
                // UnknownError.
                default:
                    return ConnectionProblemCode.UnknownError;
            }
        }
    }
}
