/*
 * Turns successive inventory snapshots into a list of Add, Delete and Modify updates. Initialize
 * stores the first snapshot as hosts with their child virtual machines, and must run before
 * GetUpdates. Each GetUpdates call builds a new snapshot, matches hosts by Id, reports host
 * changes and then machine changes under hosts present in both snapshots, and finally replaces the
 * stored snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Virtualization.Models.Inventory;

namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// Handle changes into inventory.
    /// </summary>
    public sealed class InventoryUpdatesHandler
    {
        /// <summary>
        /// Null until Initialize runs, and replaced by the new snapshot at the end of each
        /// GetUpdates call.
        /// </summary>
        private List<HostInfo> _currentState;

        /// <summary>
        /// Is updates handler initialized.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Initialize updates handler. Required before GetChanges method calls.
        /// </summary>
        /// <param name="inventory">Inventory for initialization state.</param>
        public void Initialize(IEnumerable<InventoryObject> inventory)
        {
            _currentState = GetHostsInfoFromInventory(inventory);
            IsInitialized = true;
        }

        /// <summary>
        /// Gets updates for current state.
        /// </summary>
        /// <param name="inventory">New inventory.</param>
        /// <returns>Updates for <paramref name="inventory"/>.</returns>
        public IReadOnlyCollection<Update> GetUpdates(IEnumerable<InventoryObject> inventory)
        {
            if (_currentState == null)
            {
                throw new Exception($"{nameof(InventoryUpdatesHandler)} is not initialized");
            }

            if (inventory == null)
            {
                throw new ArgumentNullException(nameof(inventory));
            }

            var newState = GetHostsInfoFromInventory(inventory);
            // Example: previous hosts A and B, new hosts B and C give newHosts [C], deletedHosts
            // [A] and sameHosts [B].
            CompareObjects(_currentState, newState, HostInfoIdEqualityComparer.Instance,
                out var newHosts,
                out var deletedHosts,
                out var sameHosts,
                out var modifiedHosts);

            var updates = new List<Update>();
            AddUpdates(updates, newHosts, OperationType.Add);
            AddUpdates(updates, deletedHosts, OperationType.Delete);
            // Only the host record is emitted here, because modified hosts are also in sameHosts
            // and their machines are compared on the next line.
            AddHostsUpdates(updates, modifiedHosts, OperationType.Modify);
            // Must run before _currentState is replaced, because it reads the previous machines
            // from that field.
            AddUpdatesForModifiedMachines(updates, sameHosts);

            _currentState = newState;
            return updates;
        }

        private void AddUpdatesForModifiedMachines(
            List<Update> target,
            List<HostInfo> hostsInfo)
        {
            foreach (var hostInfo in hostsInfo)
            {
                // Cannot fail, since every host in hostsInfo has a matching Id in the previous
                // state.
                var candidate = _currentState.First(x => x.Host.Id == hostInfo.Host.Id);
                CompareObjects(candidate.Machines,
                    hostInfo.Machines,
                    InventoryObjectIdEqualityComparer.Instance,
                    out var newMachines,
                    out var deletedMachines,
                    out _,
                    out var modifiedMachines);

                AddMachinesUpdates(target, newMachines, OperationType.Add);
                AddMachinesUpdates(target, deletedMachines, OperationType.Delete);
                AddMachinesUpdates(target, modifiedMachines, OperationType.Modify);
            }
        }

        private void CompareObjects<T>(
            IReadOnlyCollection<T> prevState,
            IReadOnlyCollection<T> newState,
            IEqualityComparer<T> comparer,
            out List<T> newObjects,
            out List<T> deletedObjects,
            out List<T> sameObjects,
            out List<T> modifiedObjects)
        {
            // Except and Intersect return distinct items, so a duplicate Id yields one entry.
            // Intersect takes its items from newState, so sameObjects hold the new versions.
            newObjects = newState.Except(prevState, comparer).ToList();
            deletedObjects = prevState.Except(newState, comparer).ToList();
            sameObjects = newState.Intersect(prevState, comparer).ToList();
            // A same-Id object counts as modified when no previous object's Equals accepts it; for
            // HostInfo this compares only Host.
            modifiedObjects = sameObjects.Where(newObject =>
                    !prevState.Any(prevObject => prevObject.Equals(newObject)))
                .ToList();
        }

        /// <summary>
        /// Emits the host update first and then one update per machine of that host, all with the
        /// same operation.
        /// </summary>
        private void AddUpdates(List<Update> target, List<HostInfo> hosts, OperationType operation)
        {
            AddHostsUpdates(target, hosts, operation);

            foreach (var info in hosts)
            {
                AddMachinesUpdates(target, info.Machines, operation);
            }
        }

        private void AddHostsUpdates(List<Update> target, IEnumerable<HostInfo> hosts, OperationType operation)
        {
            target.AddRange(hosts.Select(x => new Update
            {
                Operation = operation,
                Object = x.Host
            }));
        }

        private void AddMachinesUpdates(
            List<Update> target,
            IEnumerable<InventoryObject> machines,
            OperationType operation)
        {
            target.AddRange(machines.Select(x => new Update
            {
                Operation = operation,
                Object = x
            }));
        }

        private List<HostInfo> GetHostsInfoFromInventory(IEnumerable<InventoryObject> inventory)
        {
            // Materialized once so the per-host search for child machines does not enumerate the
            // input again. Machines whose ParentId matches no host are left out.
            var inventoryObjects = inventory.ToArray();
            return inventoryObjects
                .Where(x => x.Type == InventoryObjectType.Host)
                .Select(host => new HostInfo(host, inventoryObjects
                    .Where(x => x.Type == InventoryObjectType.VirtualMachine && x.ParentId == host.Id)))
                .ToList();
        }
    }
}
