/*
 * Holds an infrastructure's inventory as objects keyed by Id, plus a second index of virtual
 * machines keyed by the Guid parsed from their Uuid property. AddObject, ModifyObject and
 * RemoveObject keep both indexes in step, and both hold the same instances, so changes made in
 * place show through either. Update and Updates carry versioned add, modify or delete operations
 * on InventoryObject values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Virtualization.Models.Inventory
{
    public class FullInventory
    {
        /// <summary>
        /// Objects by Id, using the default case-sensitive string comparison.
        /// </summary>
        private readonly Dictionary<string, InventoryObject> _objects;
        /// <summary>
        /// Only virtual machines whose Uuid property parses as a Guid appear here.
        /// </summary>
        private readonly Dictionary<Guid, InventoryObject> _virtualMachines;

        public FullInventory()
        {
            _objects = new Dictionary<string, InventoryObject>();
            _virtualMachines = new Dictionary<Guid, InventoryObject>();
        }

        public int Version { get; set; }

        public IReadOnlyDictionary<string, InventoryObject> Objects => _objects;

        public IReadOnlyDictionary<Guid, InventoryObject> VirtualMachines => _virtualMachines;

        public void AddObject(InventoryObject inventoryObject)
        {
            // An object with an existing Id replaces the earlier one.
            _objects[inventoryObject.Id] = inventoryObject;
            TryAddObjectToVirtualMachines(inventoryObject);
        }

        public void ModifyObject(InventoryObject objectToModify)
        {
            // Throws KeyNotFoundException when no object has this Id; the stored instance is
            // updated in place and the argument's Type is ignored.
            var inventoryObject = Objects[objectToModify.Id];
            // An empty or null ParentId keeps the current parent.
            if (!string.IsNullOrEmpty(objectToModify.ParentId))
            {
                inventoryObject.ParentId = objectToModify.ParentId;
            }

            // Properties are merged: given keys overwrite, the others stay, and none are removed.
            foreach (var property in objectToModify.Properties)
            {
                inventoryObject.Properties[property.Key] = property.Value;
            }

            TryAddObjectToVirtualMachines(inventoryObject);
        }

        public void RemoveObject(InventoryObject inventoryObject)
        {
            _objects.Remove(inventoryObject.Id);
            // The uuid is read from the argument, not the stored object, so the index entry goes
            // only if the argument has VirtualMachine type and a parseable Uuid.
            if (TryGetVirtualMachineUuid(inventoryObject, out var uuid))
            {
                _virtualMachines.Remove(uuid);
            }
        }

        public FullInventory Clone()
        {
            // Each object is cloned and re-added, so the copy rebuilds its own virtual machine
            // index and shares no objects or property dictionaries.
            var inventoryClone = new FullInventory
            {
                Version = Version,
            };
            foreach (var inventoryObject in _objects.Values)
            {
                inventoryClone.AddObject(inventoryObject.Clone());
            }

            return inventoryClone;
        }

        private bool TryGetVirtualMachineUuid(InventoryObject inventoryObject, out Guid uuid)
        {
            if (inventoryObject.Type == InventoryObjectType.VirtualMachine &&
                inventoryObject.Properties.TryGetValue(PropertyKey.Uuid, out var uuidStr) &&
                Guid.TryParse(uuidStr, out uuid))
            {
                return true;
            }
            // Needed because short-circuiting can skip TryParse, which would leave the out
            // parameter unassigned.
            uuid = default;
            return false;
        }

        private void TryAddObjectToVirtualMachines(InventoryObject inventoryObject)
        {
            if (TryGetVirtualMachineUuid(inventoryObject, out var uuid))
            {
                _virtualMachines[uuid] = inventoryObject;
            }
        }
    }

    /// <summary>
    /// One inventory node; Properties holds each value as a string keyed by PropertyKey.
    /// </summary>
    public class InventoryObject
    {
        public InventoryObject()
        {
            Properties = new Dictionary<PropertyKey, string>();
        }

        public string Id { get; set; }

        public string ParentId { get; set; }

        public InventoryObjectType Type { get; set; }

        public Dictionary<PropertyKey, string> Properties { get; set; }

        public InventoryObject Clone()
        {
            var clone = new InventoryObject
            {
                Id = Id,
                ParentId = ParentId,
                Type = Type,
                Properties = new Dictionary<PropertyKey, string>(Properties),
            };

            return clone;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            var other = (InventoryObject)obj;
            // Id, ParentId and property values compare ignoring case, while property keys compare
            // exactly.
            if (!string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(ParentId, other.ParentId, StringComparison.OrdinalIgnoreCase) ||
                Type != other.Type || Properties.Count != other.Properties.Count)
            {
                return false;
            }

            // With counts already equal, finding every key of this object in the other proves both
            // key sets match: {Name, Uuid} against {Name, Address} fails on Uuid.
            return Properties.Keys.All(
                key => other.Properties.ContainsKey(key) &&
                       string.Equals(
                           Properties[key],
                           other.Properties[key],
                           StringComparison.OrdinalIgnoreCase));
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }

    /// <summary>
    /// Pairs one operation with the inventory object it concerns.
    /// </summary>
    public class Update
    {
        public OperationType Operation { get; set; }

        public InventoryObject Object { get; set; }
    }

    /// <summary>
    /// A batch of Update items together with a NextUpdateVersion number.
    /// </summary>
    public class Updates
    {
        public int NextUpdateVersion { get; set; }

        public Update[] Items { get; set; }
    }

    public enum InventoryObjectType
    {
        Root,
        Folder,
        Datacenter,
        Cluster,
        Host,
        VirtualMachine,
        Domain,
        Project,
    }

    public enum OperationType
    {
        Add,
        Modify,
        Delete,
    }

    public enum PropertyKey
    {
        Name,
        Uuid,
        Address,
        NumberOfCores,
        NumberOfProcessors,
        InfrastructureVersion,
        OsVersion,
        IpAddresses,
        ProjectId,
        ServerGroupIds,
        AvailabilityZone,
    }
}
