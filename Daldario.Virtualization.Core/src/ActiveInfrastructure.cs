/*
 * Keeps one infrastructure connected in a background loop and answers inventory queries from an
 * in-memory cache. StartProcess moves the status from Disconnected to Connecting and runs Process
 * on the thread pool. On each pass, Process picks the connecting action or the get-updates action
 * from the current status. Both actions share this class's Infrastructure object and can change
 * its status, and the connecting action replaces _cache through its ref parameter. When the loop
 * ends, the finally block disconnects the service, drops the cache and token source, and sets
 * Disconnected, so StartProcess can start again. Most query methods require Connected status
 * before they read the cache.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CertificateHelper.Interfaces;
using Configuration;
using Daldario.VIIS.Modularity;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Exceptions;
using Daldario.Virtualization.Models.Inventory;

namespace Daldario.Virtualization.Core
{
    internal class ActiveInfrastructure : IActiveInfrastructure
    {
        /// <summary>
        /// Created by each StartProcess and cancelled by StopProcess. It is disposed and set to
        /// null by DisconnectImpl once the loop has ended.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        protected readonly IConfigDataProvider _configDataProvider;
        protected readonly IVirtualizationServiceFacade _virtualizationService;
        /// <summary>
        /// Private clone whose Status drives the loop. The same instance is handed to the actions,
        /// so status changes they make are seen here directly.
        /// </summary>
        protected readonly Infrastructure _infrastructure;


        protected readonly VIIS.Logging.IComponentLogger _logger;
        /// <summary>
        /// Set through ref by the connecting action on each successful connect and cleared by
        /// DisconnectImpl. It stays null until the first connect succeeds.
        /// </summary>
        protected InventoryUpdatesCache _cache;

        public bool IsConnected => _infrastructure.Status == ConnectionStatus.Connected;

        /// <summary>
        /// Callers get a copy, so they cannot change the status or details that the loop reads.
        /// </summary>
        public Infrastructure Model => _infrastructure.Clone();

        public ActiveInfrastructure(Infrastructure infrastructure, IConfigDataProvider configDataProvider,
                                    IEventAggregator eventAggregator, ICertificateValidator certificateValidator,
                                    IVirtualizationServiceFacadeFactory virtualizationServiceFactory,
                                    VIIS.Logging.IComponentLogger parentLogger)
        {
            _logger = parentLogger.CreateChildLogger(GetType(), infrastructure.Id.ToString());
            // Cloned so the caller's object is not changed. Status is forced to Disconnected so
            // the first StartProcess is accepted whatever status was passed in.
            _infrastructure = infrastructure.Clone();
            _infrastructure.Status = ConnectionStatus.Disconnected;
            _configDataProvider = configDataProvider;

            // The factory picks the service by infrastructure type. It is created once and reused
            // across every reconnect.
            _virtualizationService = virtualizationServiceFactory.CreateVirtualizationService(infrastructure.Type,
                                                                   infrastructure.Id,
                                                                   configDataProvider,
                                                                   eventAggregator,
                                                                   certificateValidator,
                                                                   _logger);
        }

        public void StartProcess()
        {
            // A start is accepted only when Disconnected, so a second call while Connecting or
            // Connected logs and returns instead of launching a second loop.
            if (_infrastructure.Status != ConnectionStatus.Disconnected)
            {
                _logger.Warn($"Unable to start the process. Current status is '{_infrastructure.Status}'. {_infrastructure}");
                return;
            }

            _cancellationTokenSource = new CancellationTokenSource();
            // Setting Connecting before the loop starts makes the loop's first pass run the
            // connecting action.
            _infrastructure.Status = ConnectionStatus.Connecting;
            // StartProcess returns without waiting for the loop.
            Task.Run(Process);
        }

        public void StopProcess()
        {
            _logger.Trace($"Stopping process... {_infrastructure}");
            // Only requests cancellation. The loop sees it at its next check or during its delay,
            // and Process's finally block does the cleanup.
            _cancellationTokenSource?.Cancel();
        }

        public bool IsContainsMachine(Guid uuid)
        {
            // Throws when not connected, whereas TryGetMachine returns false.
            ThrowIfNotConnected();

            return _cache.TryFindMachine(uuid, out _);
        }

        public bool TryGetMachine(Guid uuid, out InventoryObject machine)
        {
            if (IsConnected==false)
            {
                machine = null;
                return false;
            }

            return _cache.TryFindMachine(uuid, out machine);
        }

        /// <summary>
        /// The default reads only the cached inventory.
        /// </summary>
        public virtual bool TryGetMachineAreasInfo(Guid uuid, out VirtualMachineEncapsulatingAreasInfo info, RequestFilterParameters filter)
        {
            return TryGetMachineAreasInfoFromInventory(uuid, out info, filter);
        }

        public virtual InventoryObject GetMachineHostInventoryObject(Guid vmId)
        {
            ThrowIfNotConnected();

            // Only the host id is needed, so the ancestor walks for cluster and datacenter are
            // skipped.
            var filter = new RequestFilterParameters()
            {
                FillClusterInfo = false,
                FillHostInfo = true,
                FillDatacenterInfo = false
            };

            if (!TryGetMachineAreasInfoFromInventory(vmId, out var info, filter))
            {
                throw new Exception($"Machine with uuid '{vmId}' not found in infrastructure '{Model.Id}'.");
            }

            // info.Host holds the machine's ParentId, which is looked up in the same cache. If
            // that parent is missing, the method throws instead of returning null.
            if (!_cache.TryFindObject(info.Host, out var inventoryObject))
            {
                throw new Exception($"Host with id '{info.Host}' not found in infrastructure '{_infrastructure.Id}'."); 
            }
            return inventoryObject;
        }
        
        public virtual FullInventory GetFullInventory()
        {
            ThrowIfNotConnected();

            return _cache.GetFull();
        }

        /// <summary>
        /// The default ignores the caller info and returns the whole inventory.
        /// </summary>
        public virtual FullInventory GetFullInventoryForSpecificVm(InventoryCallerInfo inventoryCallerInfo)
        {
            return GetFullInventory();
        }

        /// <summary>
        /// Connection status is not checked here, only whether a cache exists. While connecting for
        /// the first time, or after a disconnect, this throws InventoryNotExistsException.
        /// </summary>
        public virtual Updates GetInventoryUpdates(int version)
        {
            if (_cache == null)
            {
                throw new InventoryNotExistsException(_infrastructure.Id);
            }

            var updates = _cache.GetFromVersion(version, out var newVersion);
            // Null means the requested version is not among the batches the cache still holds.
            if (updates == null)
            {
                throw new InventoryUpdatesVersionNotExistsException(_infrastructure.Id, version);
            }

            return new Updates
            {
                NextUpdateVersion = newVersion,
                Items = updates
            };
        }

        /// <summary>
        /// The default ignores the caller info.
        /// </summary>
        public virtual Updates GetInventoryUpdatesForSpecificVm(int version, InventoryCallerInfo inventoryCallerInfo)
        {
            return GetInventoryUpdates(version);
        }

        #region Process

        /// <summary>
        /// Each pass runs the action for the current status. If the action returns true, the loop
        /// waits that action's DelayPeriod; if it returns false, the loop re-reads the status at
        /// once.
        /// </summary>
        private async void Process()
        {
            _logger.Trace($"Process started {_infrastructure}");

            var connectingAction = new ConnectingInfrastructureAction(_infrastructure, _configDataProvider, _logger);
            var getUpdatesAction = new GetUpdatesInfrastructureAction(_infrastructure, _logger);

            try
            {
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    InfrastructureAction action;
                    switch (_infrastructure.Status)
                    {
                        case ConnectionStatus.Connecting:
                            action = connectingAction;
                            break;

                        case ConnectionStatus.Connected:
                            action = getUpdatesAction;
                            break;

                        case ConnectionStatus.Disconnected:
                            // Returning from inside the try still runs the finally block, so
                            // cleanup happens on every exit path.
                            return;

                        default:
                            return;
                    }
                    
                    // Passing the field by ref lets the connecting action install a new cache
                    // directly.
                    if (action.Process(_virtualizationService, ref _cache))
                    {
                        // StopProcess makes this delay throw TaskCanceledException, which is
                        // caught below.
                        await Task.Delay(action.DelayPeriod, _cancellationTokenSource.Token);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                _logger.Trace($"Process was canceled for {_infrastructure}");
            }
            finally
            {
                _logger.Trace($"Process finished {_infrastructure}");
                // Cleanup runs before the status becomes Disconnected. Until then StartProcess
                // rejects a new start, so a new loop never overlaps this cleanup.
                DisconnectImpl();
                _infrastructure.Status = ConnectionStatus.Disconnected;
            }
        }

        private void DisconnectImpl()
        {
            _logger.Trace($"Start disconnecting from infrastructure {_infrastructure}");

            try
            {
                _virtualizationService.Disconnect();
                _logger.Info($"Disconnected from infrastructure {_infrastructure}");
            }
            catch (Exception e)
            {
                _logger.Warn(e, $"Failed to disconnect from infrastructure {_infrastructure}");
            }
            finally
            {
                // The cache and token source are cleared even if Disconnect throws. That failure
                // is only logged.
                _cache = null;
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }
        }

        protected void ThrowIfNotConnected()
        {
            if (_infrastructure.Status != ConnectionStatus.Connected)
            {
                _logger.Warn($"Infrastructure currently not connected {_infrastructure}");
                throw new InfrastructureNotConnectedException(_infrastructure.Id.ToString());
            }
        }

        private bool TryGetMachineAreasInfoFromInventory(Guid uuid, out VirtualMachineEncapsulatingAreasInfo info, RequestFilterParameters filter)
        {
            // The cache is read only after this check passes.
            ThrowIfNotConnected();

            if (!_cache.TryFindMachine(uuid, out var machine))
            {
                info = null;
                return false;
            }

            // Example: with FillHostInfo true and the other two flags false, Host is the machine's
            // ParentId and Cluster and Datacenter are null.
            info = new VirtualMachineEncapsulatingAreasInfo()
            {
                Uuid = uuid,
                InfrastructureId = Model.Id,
                InfrastructureType = Model.Type,
                Host = filter.FillHostInfo ? machine.ParentId : null,
                Cluster = filter.FillClusterInfo ? FindParentObjectByType(machine, InventoryObjectType.Cluster) : null,
                Datacenter = filter.FillDatacenterInfo ? FindParentObjectByType(machine, InventoryObjectType.Datacenter) : null,
            };

            return true;
        }

        /// <summary>
        /// Walks up the ParentId chain and returns the first ancestor of the requested type. It
        /// returns null when the chain ends or an id in it is not cached. Example chain: machine,
        /// host, cluster, datacenter. A Datacenter search visits the host and the cluster, then
        /// returns the datacenter's id.
        /// </summary>
        private string FindParentObjectByType(InventoryObject inventoryObject, InventoryObjectType type)
        {
            var parentId = inventoryObject.ParentId;
            while (!string.IsNullOrEmpty(parentId))
            {
                if (!_cache.TryFindObject(parentId, out var parent))
                {
                    return null;
                }

                if (parent.Type == type)
                {
                    return parent.Id;
                }

                parentId = parent.ParentId;
            }

            return null;
        }

        #endregion
    }
}
