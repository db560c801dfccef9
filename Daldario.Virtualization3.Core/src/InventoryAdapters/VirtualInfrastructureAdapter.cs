/*
 * Presents a virtual infrastructure as a Root inventory node whose child locations are host
 * adapters built on first access, while its VM list stays empty. The factories give it either a
 * root id built from an optional string or a child id derived from the parent id and the
 * infrastructure's own Id. Host loading falls back to an empty array when it fails as a whole.
 */
using System;
using System.Linq;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using Daldario.Viis.Hypervisors.Core;
using Daldario.VIIS.Logging;
using Common.Extensions;

namespace Daldario.Virtualization3.Core.InventoryAdapters;

public sealed class VirtualInfrastructureAdapter : InventoryObjectBase
{
    private VirtualInfrastructureAdapter(
        IVirtualInfrastructureEx virtualInfrastructure,
        InfrastructureObjectId id,
        IComponentLogger logger)
    {
        _logger = logger;
        VirtualInfrastructure = virtualInfrastructure;
        Id = id;
        DisplayName = VirtualInfrastructure.Name;
        // Host enumeration waits until ChildLocations.Value is first read, and its result is then
        // cached.
        ChildLocations = new Lazy<IInventoryObject[]>(GetManagedHosts);
        // This node never lists VMs directly.
        ChildVms = new Lazy<IInventoryObject[]>(() => Array.Empty<IInventoryObject>());
    }

    public IVirtualInfrastructureEx VirtualInfrastructure { get; }

    public override InventoryObjectType Type => InventoryObjectType.Root;

    public static VirtualInfrastructureAdapter CreateAsRootObject(
        IVirtualInfrastructureEx virtualInfrastructure,
        string? id,
        IComponentLogger logger) =>
        new(virtualInfrastructure, InfrastructureObjectId.CreateForRootObject(id), logger);

    public static VirtualInfrastructureAdapter CreateAsChildObject(
        IVirtualInfrastructureEx virtualInfrastructure,
        InfrastructureObjectId parentId,
        IComponentLogger logger)
        => new(virtualInfrastructure, parentId.GetIdForChildObject(virtualInfrastructure.Id), logger);

    private IInventoryObject[] GetManagedHosts()
    {
        return CallNoThrow(
            () =>
            {
                // An infrastructure that is itself a hypervisor becomes its own single host, so
                // ManagedHosts is not read.
                if (VirtualInfrastructure is IHypervisor hypervisor)
                {
                    return new IInventoryObject[]
                        { HostAdapter.CreateAsChildObject(hypervisor, Id, _logger!) };
                }

                // OfType drops managed hosts that are not IHypervisor before adapters are built.
                return VirtualInfrastructure.ManagedHosts
                    .OfType<IHypervisor>()
                    .SelectNoThrow(x => HostAdapter.CreateAsChildObject(x, Id, _logger!),
                                   (host, ex) =>
                                   {
                                       // A failure for one host goes to this handler, which logs a
                                       // warning with that host's id.
                                       _logger.Warn(ex, $"Cannot load host {host.Id}");
                                   })
                    .ToArray();
            },
            "Failed to get infrastructure managed hosts",
            []);
    }
}
