/*
 * Keeps an in-memory index that maps a virtual machine's BIOS id to its tenant, so a tenant can be
 * looked up without querying the manager. The constructor subscribes to the manager's tenant and
 * VM events and then fills the index from the current tenant list. Two dictionaries are shared:
 * BIOS id to tenant id, and tenant id to tenant info. A lookup goes through the first and then the
 * second. Every handler and the lookup touch these maps only while holding `_locker`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization.MultiTenancy.Core
{
    /// <summary>
    /// <see cref="IMultiTenancyCache"/>.
    /// </summary>
    public sealed class MultiTenancyCache : IMultiTenancyCache
    {
        private readonly IComponentLogger _logger;
        /// <summary>
        /// Keys are case-insensitive, so "AB12" and "ab12" are the same VM. Each BIOS id maps to
        /// exactly one tenant id.
        /// </summary>
        private readonly Dictionary<string, string>
            _biosIdToTenantIdMapping = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, TenantInfo>
            _tenantIdToInfoMapping = new(StringComparer.OrdinalIgnoreCase);
        private readonly object _locker = new();
        private readonly IMultiTenancyManager _multiTenancyManager;


        /// <summary>
        /// Konstructor.
        /// </summary>
        /// <param name="parentLogger"> Logger to the daldario admin service log file. </param>
        public MultiTenancyCache(
            IMultiTenancyManager multiTenancyManager,
            IComponentLogger parentLogger)
        {
            _logger = parentLogger.CreateChildLogger(GetType());
            _multiTenancyManager = multiTenancyManager;
            // Handlers are attached before `Initialize` runs, so tenants added while the initial
            // list is being read are still caught. Indexer assignments make a repeated add
            // overwrite instead of throwing.
            _multiTenancyManager.TenantAdded += HandleTenantAdded;
            _multiTenancyManager.TenantRemoved += HandleTenantRemoved;
            _multiTenancyManager.TenantStatusChanged += HandleTenantStatusChanged;

            _multiTenancyManager.VirtualMachineAdded += HandleVirtualMachineAdded;
            _multiTenancyManager.VirtualMachineRemoved += HandleVirtualMachineRemoved;

            Initialize();
        }

        /// <inheritdoc/>
        public TenantInfo FindTenantByVmBiosId(string biosId)
        {
            lock (_locker)
            {
                if (!_biosIdToTenantIdMapping.TryGetValue(biosId, out var tenantId))
                {
                    return null;
                }

                // The indexer throws `KeyNotFoundException` if a BIOS id refers to a tenant id
                // that has no info entry.
                return _tenantIdToInfoMapping[tenantId];
            }
        }

        private void Initialize()
        {
            // `HandleTenantAdded` takes `_locker` again; C# `lock` is reentrant, so this does not
            // deadlock. Here, though, the manager's VM query runs while the lock is held.
            lock (_locker)
            {
                foreach (var tenantInfo in _multiTenancyManager.GetTenantList())
                {
                    HandleTenantAdded(tenantInfo);
                }
            }
        }

        private void HandleTenantAdded(TenantInfo tenantInfo)
        {
            // The VM list is fetched before locking, so event handling does not block lookups
            // during this manager call.
            var vms = _multiTenancyManager.GetTenantVirtualMachines(tenantInfo.Id);
            lock (_locker)
            {
                _tenantIdToInfoMapping[tenantInfo.Id] = tenantInfo;
                foreach (var vm in vms)
                {
                    AddVirtualMachine_NeedsWriteLock(tenantInfo, vm);
                }
            }
        }

        private void HandleTenantRemoved(TenantInfo tenantInfo)
        {
            lock (_locker)
            {
                // `ToArray` materializes the keys first, because removing entries while
                // enumerating the dictionary would throw. This is a linear scan over all cached
                // VMs.
                var vmBiosIdsToRemove = _biosIdToTenantIdMapping
                    .Where(x => x.Value == tenantInfo.Id)
                    .Select(x => x.Key)
                    .ToArray();

                foreach (var vmBiosIdToRemove in vmBiosIdsToRemove)
                {
                    _biosIdToTenantIdMapping.Remove(vmBiosIdToRemove);
                }

                _tenantIdToInfoMapping.Remove(tenantInfo.Id);
            }
        }

        private void HandleTenantStatusChanged(TenantInfo tenantInfo)
        {
            lock (_locker)
            {
                // Replaces the whole info object. An unknown tenant id is added with no VMs.
                _tenantIdToInfoMapping[tenantInfo.Id] = tenantInfo;
            }
        }

        private void HandleVirtualMachineAdded(
            TenantInfo tenantInfo,
            VirtualMachineInfo virtualMachineInfo)
        {
            lock (_locker)
            {
                AddVirtualMachine_NeedsWriteLock(tenantInfo, virtualMachineInfo);
            }
        }

        private void HandleVirtualMachineRemoved(
            TenantInfo tenantInfo,
            VirtualMachineInfo virtualMachineInfo)
        {
            lock (_locker)
            {
                RemoveVirtualMachine_NeedsWriteLock(virtualMachineInfo);
            }
        }

        /// <summary>
        /// The caller must already hold `_locker`. A BIOS id already mapped to another tenant is
        /// reassigned to this one.
        /// </summary>
        private void AddVirtualMachine_NeedsWriteLock(
            TenantInfo tenantInfo,
            VirtualMachineInfo virtualMachineInfo)
        {
            _biosIdToTenantIdMapping[virtualMachineInfo.BiosId] = tenantInfo.Id;
        }

        private void RemoveVirtualMachine_NeedsWriteLock(
            VirtualMachineInfo virtualMachineInfo)
        {
            // A missing BIOS id is only logged; no exception is raised.
            if (!_biosIdToTenantIdMapping.Remove(virtualMachineInfo.BiosId))
            {
                _logger.Error(
                    $"{nameof(MultiTenancyCache)}: Unable to remove the VM with " +
                    $"biosId='{virtualMachineInfo.BiosId}', it isn't present in the cache");
            }
        }
    }
}
