/*
 * Converts vSphere ObjectContent results into InventoryObject nodes for an inventory tree.
 * ToInventoryObject picks a converter from a map keyed by the managed object's type name. Each
 * converter reads named properties through GetPropSetValue to fill Id, Type, ParentId and a
 * Properties dictionary. Null-valued properties are stripped after conversion, so consumers only
 * see keys that had values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Models.Inventory;
using VimApi;

namespace Daldario.Virtualization.VmWare.Extensions;

public static class ObjectContentExtensions
{
    /// <summary>
    /// ClusterComputeResource and ComputeResource both become Cluster nodes, and StoragePod becomes
    /// a Folder. Any other type name has no entry.
    /// </summary>
    private static readonly Dictionary<string, Func<ObjectContent, InventoryObject>> _typesCastFuncMap =
        new()
        {
            { "VirtualMachine", ToVirtualMachine },
            { "HostSystem", ToHostSystem },
            { "ClusterComputeResource", ToComputeResource },
            { "ComputeResource", ToComputeResource },
            { "Folder", ToFolder },
            { "StoragePod", ToFolder },
            { "Datacenter", ToDatacenter }
        };

    public static InventoryObject ToInventoryObject(this ObjectContent objectContent, IComponentLogger logger)
    {
        var type = objectContent.obj.type;

        // Unknown types yield null with a warning, so callers must skip null results.
        if (!_typesCastFuncMap.ContainsKey(type))
        {
            logger.Warn("Unknown entity type: '" + type);
            return null;
        }

        var func = _typesCastFuncMap[type];

        if (func != null)
        {
            var inventoryObject = func(objectContent);
            // Rebuilds the dictionary without null values. For example, a VM whose config.uuid was
            // not retrieved keeps only its Name entry.
            inventoryObject.Properties = inventoryObject.Properties
                .Where(pair => pair.Value != null)
                .ToDictionary(
                    pair => pair.Key,
                    pair => pair.Value);

            return inventoryObject;
        }

        logger.Error("Cast func for type " + type + " is null");
        return null;
    }

    /// <summary>
    /// Returns default(T) when propSet is null or has no entry of that name, so a missing reference
    /// type gives null. More than one entry throws, and the direct cast throws InvalidCastException
    /// if val has another type.
    /// </summary>
    public static T GetPropSetValue<T>(this ObjectContent objectContent, string name)
    {
        var propsList = objectContent.propSet?.Where(p => p.name == name).ToArray();

        if (propsList is null || propsList.Any() == false)
            return default;
        if (propsList.Count() != 1)
            throw new Exception();
        return (T)propsList.First().val;
    }

    private static InventoryObject ToHostSystem(ObjectContent objectContent)
    {
        // If hardware.cpuInfo is absent, cpuInfo is null, and both the core and package counts
        // pass null into Common.Utils.GetPositiveValueOrDefault with arguments 1 and 1.
        var cpuInfo = GetPropSetValue<HostCpuInfo>(objectContent, "hardware.cpuInfo");

        // Properties = { ... } adds to the dictionary the object already holds rather than
        // assigning a new one, so InventoryObject must create Properties itself.
        return new()
        {
            Id = objectContent.obj.Value,
            Type = InventoryObjectType.Host,
            ParentId = GetPropSetValue<ManagedObjectReference>(objectContent, "parent")?.Value,
            Properties =
            {
                { PropertyKey.Name, GetPropSetValue<string>(objectContent, "name") },
                { PropertyKey.NumberOfCores, global::Common.Utils.GetPositiveValueOrDefault(cpuInfo?.numCpuCores, 1, 1).ToString() },
                { PropertyKey.NumberOfProcessors, global::Common.Utils.GetPositiveValueOrDefault(cpuInfo?.numCpuPackages, 1, 1).ToString() }
            }
        };
    }

    private static InventoryObject ToVirtualMachine(ObjectContent objectContent)
    {
        // A VM's parent is its runtime.host rather than its folder, so VMs sit under host nodes.
        return new()
        {
            Id = objectContent.obj.Value,
            Type = InventoryObjectType.VirtualMachine,
            ParentId = GetPropSetValue<ManagedObjectReference>(objectContent, "runtime.host")?.Value,
            Properties =
            {
                { PropertyKey.Name, GetPropSetValue<string>(objectContent, "name") },
                { PropertyKey.Uuid, GetPropSetValue<string>(objectContent, "config.uuid") }
            }
        };
    }

    private static InventoryObject ToComputeResource(ObjectContent objectContent)
    {
        return new()
        {
            Id = objectContent.obj.Value,
            Type = InventoryObjectType.Cluster,
            ParentId = GetPropSetValue<ManagedObjectReference>(objectContent, "parent")?.Value,
            Properties =
            {
                { PropertyKey.Name, GetPropSetValue<string>(objectContent, "name") }
            }
        };
    }

    private static InventoryObject ToFolder(ObjectContent objectContent)
    {
        return new()
        {
            Id = objectContent.obj.Value,
            Type = InventoryObjectType.Folder,
            ParentId = GetPropSetValue<ManagedObjectReference>(objectContent, "parent")?.Value,
            Properties =
            {
                { PropertyKey.Name, GetPropSetValue<string>(objectContent, "name") }
            }
        };
    }

    private static InventoryObject ToDatacenter(ObjectContent objectContent)
    {
        return new()
        {
            Id = objectContent.obj.Value,
            Type = InventoryObjectType.Datacenter,
            ParentId = GetPropSetValue<ManagedObjectReference>(objectContent, "parent")?.Value,
            Properties =
            {
                { PropertyKey.Name, GetPropSetValue<string>(objectContent, "name") }
            }
        };
    }
}
