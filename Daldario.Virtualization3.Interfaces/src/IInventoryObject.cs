/*
 * A node in an infrastructure inventory tree. Child locations and child VMs are Lazy arrays, so
 * they are built only on first access to Value.
 */
using System;

using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;

namespace Daldario.Virtualization3.Interfaces;

public interface IInventoryObject
{
    /// <summary>
    /// The InfrastructureObjectId links to the parent's ID, so a node's path can be recovered from
    /// its Id alone.
    /// </summary>
    InfrastructureObjectId Id { get; }

    Lazy<IInventoryObject[]> ChildLocations { get; }

    Lazy<IInventoryObject[]> ChildVms { get; }

    InventoryObjectType Type { get; }

    string DisplayName { get; }
}
