/*
 * Represents an OpenStack domain as a location node whose children are the projects it manages.
 * Those children are built lazily as ProjectAdapter instances under this domain's id. A domain
 * holds no virtual machines directly, and its State starts as Started without querying anything.
 */
using System;
using System.Collections.Generic;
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
    public class DomainAdapter : InventoryObjectBase
    {
        private DomainAdapter(OpenStackDomain domain, InfrastructureObjectId id, IComponentLogger parentComponentLogger)
        {
            _logger = parentComponentLogger.CreateChildLogger(GetType());
            Domain = domain;
            Id = id;
            DisplayName = Domain.Name;
            // State is fixed to Started here and has a public setter, so any other value must come
            // from code that assigns it later.
            State = HypervisorState.Started;
            ChildLocations = new Lazy<IInventoryObject[]>(() => GetManagedProjects_NoThrow()
                .SelectNoThrow(x => ProjectAdapter.CreateAsChildObject(x, Id, _logger), (project, ex) => _logger
                    .Warn(ex, $"Cannot load project {project.Id}"))
                .ToArray());
            ChildVms = new Lazy<IInventoryObject[]>(() => Array.Empty<IInventoryObject>());
        }

        public OpenStackDomain Domain { get; }

        public override InventoryObjectType Type => InventoryObjectType.Domain;

        public HypervisorState State { get; set; }

        public static DomainAdapter CreateAsChildObject(OpenStackDomain domain, InfrastructureObjectId parentId,
            IComponentLogger logger) =>
            new DomainAdapter(domain, parentId.GetIdForChildObject(domain.Id), logger);

        /// <summary>
        /// OfType keeps only the OpenStackProject entries of ManagedHosts, so managed objects of
        /// any other type are dropped without a warning. The fallback is an empty list.
        /// </summary>
        private IList<OpenStackProject> GetManagedProjects_NoThrow() =>
            CallNoThrow(
                () => Domain.ManagedHosts.OfType<OpenStackProject>().ToList(),
                "Failed to get domain managed projects",
                new List<OpenStackProject>());
    }
}
