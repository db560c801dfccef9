using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Configuration;
using CertificateHelper.Interfaces;
using Daldario.Synchronization;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;

namespace Daldario.Virtualization.Core
{
    /// <summary>
    /// Cache for Openstack infrastructure.
    /// </summary>
    internal class OpenStackActiveInfrastructure : ActiveInfrastructure, IOpenStackActiveInfrastructure
    {
        /// <summary>
        /// Cast of the base class's virtualization service, set once in the constructor; every
        /// OpenStack-specific call (host CPU info) goes through it.
        /// </summary>
        private readonly OpenStack.IOpenStackServiceFacade _openStackServiceFacade;
        /// <summary>
        /// Ids of machines recorded as security machines through AddSvmIdToCache. Entries are only
        /// added, never removed, and every access takes _svmIdsCacheLock.
        /// </summary>
        private readonly HashSet<Guid> _svmIdsCache;
        private readonly ReaderWriterLockSlim _svmIdsCacheLock = new ReaderWriterLockSlim();

        /// <summary>
        /// OpenstackActiveInfrastructure constructor.
        /// </summary>
        /// <param name="infrastructure">Infrastructure.</param>
        /// <param name="configDataProvider">Config data provider.</param>
        /// <param name="eventAggregator">Event aggregator.</param>
        /// <param name="certificateValidator">CertificateValidator.</param>
        /// <param name="virtualizationServiceFactory">Virtualization service facade factory.</param>
        /// <param name="parentLogger">Parent logger.</param>
        public OpenStackActiveInfrastructure(
            Models.Infrastructure infrastructure,
            IConfigDataProvider configDataProvider,
            IEventAggregator eventAggregator,
            ICertificateValidator certificateValidator,
            IVirtualizationServiceFacadeFactory virtualizationServiceFactory,
            IComponentLogger parentLogger
        ) : base(infrastructure, configDataProvider, eventAggregator, certificateValidator, virtualizationServiceFactory,
            parentLogger)
        {
            // The factory must have built an OpenStack facade for this infrastructure type; any
            // other facade type fails construction here instead of failing later on a null
            // reference.
            _openStackServiceFacade = _virtualizationService as OpenStack.IOpenStackServiceFacade;
            if (_openStackServiceFacade == null)
            {
                throw new Exception(
                    $"Error while creating {nameof(OpenStackActiveInfrastructure)}: _virtualizationService type is not {nameof(OpenStack.IOpenStackServiceFacade)}");
            }

            _svmIdsCache = new HashSet<Guid>();
        }

        /// <summary>
        /// Read and returns extended information about the specified machine for OpenStack infrastructures.
        /// </summary>
        /// <param name="uuid">The unique ID of the machine.</param>
        /// <param name="info"> Resulting information about the specified machine with
        /// the following info:
        /// - uuid: The unique ID of the machine.
        /// - InfrastructureType: infrastructure type
        /// - InfrastructureId: The unique ID of the infrastructure.
        /// - openstack specified information.
        /// Information does not have the following info:
        /// - firewall.
        /// - antiVirus apps.
        /// </param>
        /// <param name="filter"> Specify filter for Security Server. </param>
        /// <returns> True if information was successfully read, false otherwise. </returns>
        public override bool TryGetMachineAreasInfo(
            Guid uuid,
            out VirtualMachineEncapsulatingAreasInfo info,
            RequestFilterParameters filter = default
        )
        {
            ThrowIfNotConnected();
            // Only machines already in the cache are answered; an unknown uuid gives false and a
            // null info rather than an exception, so the caller can try other infrastructures.
            if (!_cache.TryFindMachine(uuid, out var machine))
            {
                info = null;
                return false;
            }

            // Host, cluster and datacenter are not real topology. Each one is whichever OpenStack
            // id (project, user or domain) the configured mapping selects for that entity.
            info = new VirtualMachineEncapsulatingAreasInfo()
            {
                Uuid = uuid,
                InfrastructureId = Model.Id,
                InfrastructureType = Model.Type,
                Host = GetOpenStackEntityId(machine,
                    _configDataProvider.HypervisorSpecificSettings.OpenstackSettings.HostMapping),
                Cluster = GetOpenStackEntityId(machine,
                    _configDataProvider.HypervisorSpecificSettings.OpenstackSettings.ClusterMapping),
                Datacenter = GetOpenStackEntityId(machine,
                    _configDataProvider.HypervisorSpecificSettings.OpenstackSettings.DatacenterMapping)
            };

            return true;
        }

        /// <summary>
        /// Gets the host inventory object of the machine.
        /// </summary>
        /// <param name="vmId">VmUuid.</param>
        public override InventoryObject GetMachineHostInventoryObject(Guid vmId)
        {
            // The base lookup gives the placeholder parent for a machine with no host. Only
            // machines also recorded as security machines are redirected to the other placeholder
            // host; other parentless machines keep it.
            InventoryObject host = base.GetMachineHostInventoryObject(vmId);
            if (string.Equals(host.Id, "8ae17d4e-dd50-4b1e-8d03-6f811d6e2215", StringComparison.OrdinalIgnoreCase) &&
                IsCachedSvm(vmId))
            {
                host = _cache.GetObject("ee58601c-e64f-4d7a-ae08-9db88b71af8d");
                _logger.Trace($"Vm {vmId} is parentless svm, moving it to fake host {_infrastructure}");
            }

            // The machine is looked up again by its string id because the CPU query below needs
            // the machine's inventory object, not only its host.
            if (!_cache.TryFindObject(vmId.ToString(), out var objectVm))
            {
                throw new Exception($"{nameof(OpenStackActiveInfrastructure)}: " + $"Machine " +
                                    $"with uuid '{vmId}' not found in infrastructure '{Model.Id}'.");
            }

            // The cached host is cloned before its CPU properties are written, so per-machine
            // values never change the shared cache entry.
            host = host.Clone();
            // The return value is ignored. If the query fails, whatever the out values hold is
            // written to the properties.
            _openStackServiceFacade.TryGetHostCpuInfoForVm(objectVm, out var totalCoresCount, out var cpuSpeedMhz);
            host.Properties[PropertyKey.NumberOfCores] =
                cpuSpeedMhz.ToString();
            host.Properties[PropertyKey.NumberOfProcessors] =
                totalCoresCount.ToString();

            return host;
        }

        /// <summary>
        /// Read and returns full inventory of the apps.
        /// </summary>
        /// <returns> The result of enumeration validate inventory. </returns>
        public override FullInventory GetFullInventory()
        {
            var inventory = base.GetFullInventory();
            // This has to use the same rule as GetMachineHostInventoryObject, so full inventory
            // and single-host lookups put a security machine under the same placeholder host.
            MoveParentlessSvmsToFakeHost(inventory.VirtualMachines.Values);

            return inventory;
        }

        /// <summary>
        /// Read and returns full inventory of the apps, filtered for vm when required.
        /// </summary>
        /// <returns> The full inventory of apps. </returns>
        public override FullInventory GetFullInventoryForSpecificVm(InventoryCallerInfo inventoryCallerInfo)
        {
            var inventory = GetFullInventory();
            // Only objects of this inventory are updated. The host found there gets CPU data for
            // the security machine that has the caller's IP address.
            UpdateSvmHostWithCpuCoreInfo(inventory.Objects.Values, inventory, inventoryCallerInfo);

            return inventory;
        }

        /// <summary>
        /// Gets the specified updates of the apps inventory.
        /// </summary>
        /// <param name="version"> The version which is required to get updates. </param>
        /// <returns> The updates of the apps inventory. </returns>
        public override Updates GetInventoryUpdates(int version)
        {
            var updates = base.GetInventoryUpdates(version);
            // Updates get the same reparenting as the full inventory; otherwise an update could
            // move a security machine back under the hostless placeholder.
            MoveParentlessSvmsToFakeHost(updates.Items.Select(x => x.Object));

            return updates;
        }

        /// <summary>
        /// Gets the specified updates of the apps inventory, filtered for vm when required.
        /// </summary>
        /// <param name="version"> The version which is required to get updates. </param>
        /// <param name="inventoryCallerInfo"> Call source info. null if app is not vm. </param>
        /// <returns> The updates of the apps inventory. </returns>
        public override Updates GetInventoryUpdatesForSpecificVm(int version, InventoryCallerInfo inventoryCallerInfo)
        {
            var updates = GetInventoryUpdates(version);
            // A full inventory is built on every call because the matching security machine may
            // not be among the changed items. Only hosts present in the updates are changed.
            var fullInventory = GetFullInventory();
            UpdateSvmHostWithCpuCoreInfo(updates.Items.Select(x => x.Object), fullInventory, inventoryCallerInfo);

            return updates;
        }

        /// <summary>
        /// Repeat adds are harmless because the set ignores duplicates. Only adds after this call
        /// affect later reparenting.
        /// </summary>
        public void AddSvmIdToCache(Guid uuid)
        {
            using (var unused = new WriteLocker(_svmIdsCacheLock))
            {
                _logger.Trace($"Adding vm {uuid} to svm ids cache {_infrastructure}");
                _svmIdsCache.Add(uuid);
            }
        }

        private bool IsCachedSvm(Guid uuid)
        {
            using (var unused = new ReadLocker(_svmIdsCacheLock))
            {
                return _svmIdsCache.Contains(uuid);
            }
        }

        private void MoveParentlessSvmsToFakeHost(IEnumerable<InventoryObject> inventoryObjects)
        {
            // One read lock is held for the whole loop, so the set cannot change while objects are
            // being checked.
            using (var unused = new ReadLocker(_svmIdsCacheLock))
            {
                foreach (InventoryObject inventoryObject in inventoryObjects)
                {
                    // Objects whose id is not a GUID (non-machine objects) are skipped. Only an
                    // object whose parent is exactly the hostless placeholder, compared
                    // case-insensitively, is moved.
                    if (Guid.TryParse(inventoryObject.Id, out var id) && _svmIdsCache.Contains(id) &&
                        string.Equals(inventoryObject.ParentId, "8ae17d4e-dd50-4b1e-8d03-6f811d6e2215",
                            StringComparison.OrdinalIgnoreCase))
                    {
                        _logger.Trace(
                            $"Inventory object {inventoryObject.Id} is parentless svm, moving it to fake host {_infrastructure}");
                        // ParentId is changed in place on the objects passed in, so the caller's
                        // inventory or updates carry the new parent.
                        inventoryObject.ParentId = "ee58601c-e64f-4d7a-ae08-9db88b71af8d";
                    }
                }
            }
        }

        private void UpdateSvmHostWithCpuCoreInfo(
            IEnumerable<InventoryObject> inventoryObjects,
            FullInventory fullInventory,
            InventoryCallerInfo inventoryCallerInfo
        )
        {
            // Nothing is done unless the caller filters by IP address with a non-empty value. A
            // null caller info also exits here.
            if (inventoryCallerInfo?.VmInventoryFilter != VmInventoryFilter.IpAddress ||
                string.IsNullOrEmpty(inventoryCallerInfo.VmInventoryFilterValue))
            {
                return;
            }

            // IpAddresses is a ';'-separated list matched by whole entries: a filter of "10.0.0.1"
            // matches "10.0.0.1;10.0.0.2" but not "10.0.0.10". The first matching machine is used,
            // and a missing property counts as no match.
            var svmInventoryObject = fullInventory.VirtualMachines.Values.FirstOrDefault(vm =>
                vm.Properties[PropertyKey.IpAddresses]?.Split(';')
                    .Contains(inventoryCallerInfo.VmInventoryFilterValue) == true);

            if (svmInventoryObject == null)
            {
                return;
            }

            // The host must appear in the given objects. When the security machine's host is not
            // among the changed items, nothing is updated.
            InventoryObject host = inventoryObjects.FirstOrDefault(i =>
                i.Type == InventoryObjectType.Host &&
                string.Equals(i.Id, svmInventoryObject.ParentId, StringComparison.OrdinalIgnoreCase));

            if (host != null)
            {
                _openStackServiceFacade.TryGetHostCpuInfoForVm(svmInventoryObject, out var totalCoresCount,
                    out var cpuSpeedMhz);
                host.Properties[PropertyKey.NumberOfCores] =
                    cpuSpeedMhz.ToString();
                host.Properties[PropertyKey.NumberOfProcessors] =
                    totalCoresCount.ToString();
            }
        }

        /// <summary>
        /// Mapping of entities to OpenStack ids: project, server groups or availability zone. Any
        /// other enum value throws.
        /// </summary>
        private string GetOpenStackEntityId(InventoryObject vm, OpenStackEntity openStackEntity) =>
            openStackEntity switch
            {
                OpenStackEntity.Project => vm.Properties[PropertyKey.ProjectId],
                OpenStackEntity.ServerGroup => vm.Properties[PropertyKey.ServerGroupIds],
                OpenStackEntity.AvailabilityZone => vm.Properties[PropertyKey.AvailabilityZone],
                _ => throw new ArgumentOutOfRangeException()
            };
    }
}
