/*
 * Holds one infrastructure's current inventory together with a bounded history of numbered update
 * batches. Clients can take the full inventory or fetch the changes made since a version they
 * hold. Under a write lock, AddUpdates applies each batch to the inventory, stamps it with the
 * next version and appends it to the history, dropping the oldest batch when the history is full.
 * Readers take a read lock. Versions start at 0 with an empty placeholder batch and wrap back to 0
 * after the upper bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Synchronization;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Models.Inventory;

namespace Daldario.Virtualization.Core
{
    internal sealed class InventoryUpdatesCache
    {
        /// <summary>
        /// Read once by each constructor, so replacing it affects only caches created afterwards.
        /// </summary>
        internal static Func<int> GetMaxVersionBound = () => int.MaxValue;

        /// <summary>
        /// Oldest batch first; each entry comes from one AddUpdates call.
        /// </summary>
        private readonly LinkedList<VersioningUpdates> _updates;
        private readonly FullInventory _fullInventory;
        private readonly int _maxUpdates;
        private readonly int _versionUpperBound;
        private readonly IComponentLogger _logger;
        private readonly System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim();

        public Guid InfrastructureId { get; }

        public int LastVersion { get; private set; }

        public InventoryUpdatesCache(Guid infrastructureId, IEnumerable<InventoryObject> initObjects, uint maxUpdates,
                                     IComponentLogger parentLogger)
        {
            if (maxUpdates < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxUpdates),  "Must be greater than '0'");
            }

            _versionUpperBound = GetMaxVersionBound();
            if (_versionUpperBound < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(_versionUpperBound), "Must be greater than '0'");
            }

            // Versions run from 0 through the bound, so requiring the bound to exceed the batch
            // count keeps the versions held in the history distinct. Example: bound 5 and
            // maxUpdates 3 give six possible versions for three entries.
            if (_versionUpperBound <= maxUpdates)
            {
                throw new InvalidOperationException($"Max version bound ({_versionUpperBound}) should be greater then max cache updates count");
            }

            _maxUpdates = (int)maxUpdates;
            _updates = new LinkedList<VersioningUpdates>();
            // The placeholder batch lets a client that holds version 0 ask for every change since
            // the initial inventory. It counts toward _maxUpdates, so later batches eventually
            // evict it.
            AddFakeZeroUpdate();

            _fullInventory = new FullInventory();
            _logger = parentLogger.CreateChildLogger(GetType());

            foreach (var inventoryObject in initObjects)
            {
                _fullInventory.AddObject(inventoryObject);
            }

            InfrastructureId = infrastructureId;
            LastVersion = 0;
            _fullInventory.Version = 0;
        }

        ~InventoryUpdatesCache()
        {
            // The lock is released only when the object is finalized.
            _lock.Dispose();
        }

        public void AddUpdates(IReadOnlyCollection<Update> updates)
        {
            using (var writeLock = new WriteLocker(_lock))
            {
                // The next version is computed before the updates are applied. An unknown
                // operation throws partway through, leaving earlier updates in the batch applied
                // while no batch is saved and LastVersion stays unchanged.
                var nextVersion = GetNextUpdateVersion(LastVersion);
                foreach (var update in updates)
                {
                    switch (update.Operation)
                    {
                        case OperationType.Add:
                            AddObject(update.Object);
                            break;

                        case OperationType.Modify:
                            ModifyObject(update.Object);
                            break;

                        case OperationType.Delete:
                            DeleteObject(update.Object);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(update.Operation), update.Operation,
                                                                  "Unknown inventory update operation");
                    }
                }

                // ToArray copies the batch, so later changes to the caller's collection do not
                // alter the history.
                SaveUpdate(new VersioningUpdates(updates.ToArray(), nextVersion));

                LastVersion = nextVersion;
                _fullInventory.Version = nextVersion;
            }
        }

        public FullInventory GetFull()
        {
            using (new ReadLocker(_lock))
            {
                return _fullInventory.Clone();
            }
        }

        public bool TryFindObject(string id, out InventoryObject inventoryObject)
        {
            using (new ReadLocker(_lock))
            {
                return _fullInventory.Objects.TryGetValue(id, out inventoryObject);
            }
        }

        public InventoryObject GetObject(string id)
        {
            using (new ReadLocker(_lock))
            {
                return _fullInventory.Objects[id];
            }
        }

        public bool TryFindMachine(Guid uuid, out InventoryObject inventoryObject)
        {
            using (new ReadLocker(_lock))
            {
                return _fullInventory.VirtualMachines.TryGetValue(uuid, out inventoryObject);
            }
        }

        public Update[] GetFromVersion(int version, out int newVersion)
        {
            using (new ReadLocker(_lock))
            {
                // If the version is not found, null is returned with newVersion 0.
                // ActiveInfrastructure turns this into an exception.
                var versioningUpdates = _updates.LastOrDefault(u => u.Version == version);
                if (versioningUpdates == null)
                {
                    newVersion = 0;
                    return null;
                }

                // Example: history holds versions 3, 4 and 5. A client at 3 gets the updates of 4
                // then 5 with newVersion 5. A client at 5 gets an empty array. A client at 2
                // (evicted) gets null.
                var startIndex = _updates.IndexOf(versioningUpdates) + 1;
                // Batches with null or empty update lists are skipped, and null updates are
                // dropped below.
                var updates = _updates.Skip(startIndex).Where(x => x.Updates?.Any() == true).ToArray();

                newVersion = LastVersion;
                return updates.Select(r => r.Updates).SelectMany(u => u).Where(u => u != null).ToArray();
            }
        }
        
        private void SaveUpdate(VersioningUpdates update)
        {
            // Only one batch is added per call, so removing one keeps the history at no more than
            // _maxUpdates entries.
            if (_updates.Count >= _maxUpdates)
            {
                _updates.RemoveFirst();
            }

            _updates.AddLast(update);
        }

        private void AddObject(InventoryObject objectToAdd)
        {
            // A duplicate add is ignored and logged at trace level, but the update still stays in
            // the saved batch.
            var existingObject = FindObject(objectToAdd.Type, objectToAdd.Id);
            if (existingObject != null)
            {
                _logger.Trace($"Object '{objectToAdd.Type} : {objectToAdd.Id}' already in inventory '{InfrastructureId}'");
                TraceInventoryObjectProperties(objectToAdd);
                return;
            }

            _fullInventory.AddObject(objectToAdd);
            _logger.Trace($"Object '{objectToAdd.Type} : {objectToAdd.Id}' added to inventory '{InfrastructureId}'");
        }

        private void ModifyObject(InventoryObject objectToModify)
        {
            var existingObject = FindObject(objectToModify.Type, objectToModify.Id);
            // Modify and delete of an absent object are logged as warnings and skipped. The update
            // is still recorded in the batch.
            if (existingObject == null)
            {
                _logger.Warn($"Object '{objectToModify.Type} : {objectToModify.Id}' not found in inventory '{InfrastructureId}'");
                TraceInventoryObjectProperties(objectToModify);
                return;
            }

            _fullInventory.ModifyObject(objectToModify);
            _logger.Trace($"Object '{objectToModify.Type} : {objectToModify.Id}' modified in inventory '{InfrastructureId}'");
        }

        private void DeleteObject(InventoryObject objectToDelete)
        {
            var existingObject = FindObject(objectToDelete.Type, objectToDelete.Id);
            if (existingObject == null)
            {
                _logger.Warn($"Object '{objectToDelete.Type} : {objectToDelete.Id}' not found in inventory '{InfrastructureId}'");
                TraceInventoryObjectProperties(objectToDelete);
                return;
            }

            _fullInventory.RemoveObject(existingObject);
            _logger.Trace($"Object '{objectToDelete.Type} : {objectToDelete.Id}' deleted from inventory '{InfrastructureId}'");
        }

        private InventoryObject FindObject(InventoryObjectType type, string id)
        {
            // The lookup uses only the id.
            _fullInventory.Objects.TryGetValue(id, out var inventoryObject);

            return inventoryObject;
        }

        private void TraceInventoryObjectProperties(InventoryObject inventoryObject)
        {
            _logger.Trace("Object properties:");
            foreach (var (key, value) in inventoryObject.Properties)
            {
                _logger.Trace($"{key} : {value}");
            }
            _logger.Trace("---");
        }

        private int GetNextUpdateVersion(int previousVersion)
        {
            // Example with bound 3: 1 becomes 2, 2 becomes 3, and 3 wraps to 0.
            return (previousVersion == _versionUpperBound) ? 0 : ++previousVersion;
        }

        private void AddFakeZeroUpdate()
        {
            _updates.AddFirst(new VersioningUpdates(Array.Empty<Update>(), 0));
        }
    }
}
