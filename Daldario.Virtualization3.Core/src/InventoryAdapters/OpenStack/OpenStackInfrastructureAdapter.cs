/*
 * Builds the root node of an OpenStack inventory tree from a virtual infrastructure. Its child
 * locations are the domains and projects it manages, turned into DomainAdapter or ProjectAdapter
 * children on first access. It has no virtual machines of its own. The root id comes from
 * InfrastructureObjectId.CreateForRootObject, and each child id is derived from it.
 */
using System;
using System.Linq;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.OpenStack;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization3.Core.InventoryAdapters.OpenStack
{
    public sealed class OpenStackInfrastructureAdapter : InventoryObjectBase
    {
        private OpenStackInfrastructureAdapter(IVirtualInfrastructureEx virtualInfrastructure,
            InfrastructureObjectId id, IComponentLogger parentComponentLogger)
        {
            _logger = parentComponentLogger.CreateChildLogger(GetType());
            VirtualInfrastructure = virtualInfrastructure;
            Id = id;
            DisplayName = VirtualInfrastructure.Name;
            ChildLocations = new Lazy<IInventoryObject[]>(() => GetManagedHosts_NoThrow());
            ChildVms = new Lazy<IInventoryObject[]>(() => Array.Empty<IInventoryObject>());
        }

        public IVirtualInfrastructureEx VirtualInfrastructure { get; }

        public override InventoryObjectType Type => InventoryObjectType.Root;

        public static OpenStackInfrastructureAdapter CreateAsRootObject(IVirtualInfrastructureEx virtualInfrastructure,
            string id, IComponentLogger logger) =>
            new OpenStackInfrastructureAdapter(virtualInfrastructure, InfrastructureObjectId.CreateForRootObject(id),
                logger);

        /// <summary>
        /// Each managed object is matched by its runtime type, and any other type throws. Such an
        /// exception, like one raised while building a child adapter, is what the second lambda
        /// logs as a warning with the object's Id. The outer CallNoThrow covers reading
        /// ManagedHosts itself, with an empty array as fallback, and ToArray runs the whole
        /// projection inside it.
        /// </summary>
        private IInventoryObject[] GetManagedHosts_NoThrow() => CallNoThrow(
            () => VirtualInfrastructure.ManagedHosts.SelectNoThrow<IVirtualInfrastructureEx, IInventoryObject>(
                x =>
                    x switch
                    {
                        OpenStackProject project => ProjectAdapter.CreateAsChildObject(project, Id, _logger),
                        OpenStackDomain domain => DomainAdapter.CreateAsChildObject(domain, Id, _logger),
                        _ => throw new Exception("Unknown OpenStack inventory object type")
                    }, (managedObject, ex) => _logger
                    .Warn(ex, $"Cannot load managed object {managedObject.Id}")).ToArray(),
            "Failed to get OpenStack managed inventory objects",
            Array.Empty<IInventoryObject>());
    }
}
