/*
 * Wraps an OpenStack project as an inventory node whose networks, flavors, volume types, server
 * groups, availability zones, security groups, child projects and machines are each fetched on
 * first use and then cached. Instances come only from CreateAsChildObject, which derives the id
 * from the parent's id. Every fetch goes through a _NoThrow helper that hands CallNoThrow the
 * query, a log message and an empty list as the default. Child projects and machines are then
 * turned into adapters item by item, with a warning callback naming each item's id.
 */
using Daldario.Virtualization3.Core.InventoryAdapters.OpenStack;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.OpenStack;
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.OpenStack.Deployment;
using Daldario.VIIS.Logging;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using OpenstackClient.Model;
using Common.Extensions;


namespace Daldario.Virtualization3.Core.InventoryAdapters.OpenStack
{
	public class ProjectAdapter : InventoryObjectBase
	{
		/// <summary>
		/// Private so callers go through CreateAsChildObject; nothing is queried here, since the
		/// lambdas below run only when a Lazy's Value is first read.
		/// </summary>
		private ProjectAdapter(OpenStackProject project, InfrastructureObjectId id, IComponentLogger logger)
		{
			_logger = logger;
			Project = project;
			Id = id;
			DisplayName = Project.DisplayName;
			
			// State starts as Running and is not read from the project.
			State = HypervisorState.Running;
			// Lazy<T> built from a factory alone is thread-safe and keeps its first result, so
			// each list reflects the project at first access, not later changes.
			Networks = new Lazy<IEnumerable<OpenStackVirtualNetwork>>(() => GetVirtualNetworks_NoThrow());
			Flavors = new Lazy<IEnumerable<FlavorDetails>>(() => GetFlavors_NoThrow());
			VolumeTypes = new Lazy<IEnumerable<VolumeTypeDetails>>(() => GetVolumeTypes_NoThrow());
			ServerGroups = new Lazy<IEnumerable<ServerGroupDetails>>(() => GetServerGroups_NoThrow());
			AvailabilityZones = new Lazy<IEnumerable<AvailabilityZoneDetails>>(() => GetAvailabilityZones_NoThrow());
			SecurityGroups = new Lazy<IEnumerable<SecurityGroupDetails>>(() => GetSecurityGroups_NoThrow());
			// Child projects take this node's Id as their parent id, so ids nest down the project
			// tree.
			ChildLocations = new Lazy<IInventoryObject[]>(() => GetManagedProjects());
			ChildVms = new Lazy<IInventoryObject[]>(() => GetManagedVms());
		}
		
		public OpenStackProject Project { get; }
		public override InventoryObjectType Type => InventoryObjectType.Project;
		public HypervisorState State { get; set; }
		public Lazy<IEnumerable<OpenStackVirtualNetwork>> Networks { get; }
		public Lazy<IEnumerable<FlavorDetails>> Flavors { get; }
		public Lazy<IEnumerable<VolumeTypeDetails>> VolumeTypes { get; }
		public Lazy<IEnumerable<ServerGroupDetails>> ServerGroups { get; }
		public Lazy<IEnumerable<AvailabilityZoneDetails>> AvailabilityZones { get; }
		public Lazy<IEnumerable<SecurityGroupDetails>> SecurityGroups { get; }

		/// <summary>
		/// The id comes from the parent's id and the project's own Id, not from the caller.
		/// </summary>
		public static ProjectAdapter CreateAsChildObject(OpenStackProject project, InfrastructureObjectId parentId, IComponentLogger logger)
		{
			return new ProjectAdapter(project, parentId.GetIdForChildObject(project.Id), logger);
		}

		public IDeploymentToken CreateDeploymentToken(OpenStackImageUploadManager openStackImageUploadManager)
		{
			return Project.CreateDeploymentToken(openStackImageUploadManager);
		}

		/// <summary>
		/// SelectNoThrow gets the adapter factory plus a callback that receives the source project
		/// and the exception and logs the project id; ToArray fixes the result for the Lazy to
		/// cache.
		/// </summary>
		private ProjectAdapter[] GetManagedProjects()
		{
			return GetManagedProjects_NoThrow().SelectNoThrow(
				x => CreateAsChildObject(x, Id, _logger),
				(project, ex) => _logger.Warn(ex, $"Cannot load project {project.Id}")).ToArray();
		}

		/// <summary>
		/// Each machine becomes an OpenStackVirtualMachineAdapter under this node's Id, stored as
		/// its VirtualMachineAdapter base.
		/// </summary>
		private VirtualMachineAdapter[] GetManagedVms()
		{
			return GetProjectVirtualMachines_NoThrow().SelectNoThrow(
				x => new OpenStackVirtualMachineAdapter(x, Id, _logger),
				(vm, ex) => _logger.Warn(ex, $"Cannot load vm {vm.Id}")).ToArray();
		}

		private IList<IVirtualMachine> GetProjectVirtualMachines_NoThrow()
		{
			// ToList runs the query inside CallNoThrow, so a failure while enumerating happens
			// within the call rather than later in a caller's loop.
			return CallNoThrow(
				() => Project.Machines.ToList(),
				$"Failed to get project virtual machines",
				new List<IVirtualMachine>());
		}

		private IList<OpenStackProject> GetManagedProjects_NoThrow()
		{
			// OfType drops managed hosts that are not OpenStackProject instead of failing on them.
			return CallNoThrow(
				() => Project.ManagedHosts.OfType<OpenStackProject>().ToList(),
				$"Failed to get managed projects",
				new List<OpenStackProject>());
		}

		private IList<OpenStackVirtualNetwork> GetVirtualNetworks_NoThrow()
		{
			// Cast, unlike OfType, throws if a network is not an OpenStackVirtualNetwork, and that
			// throw happens inside CallNoThrow.
			return CallNoThrow(
				() => Project.Networks.Cast<OpenStackVirtualNetwork>().ToList(),
				$"Failed to get project's virtual networks",
				new List<OpenStackVirtualNetwork>());
		}

		private IList<FlavorDetails> GetFlavors_NoThrow()
		{
			return CallNoThrow(
				() => Project.Flavors.ToList(),
				$"Failed to get project's flavors",
				new List<FlavorDetails>());
		}

		private IList<VolumeTypeDetails> GetVolumeTypes_NoThrow()
		{
			return CallNoThrow(
				() => Project.VolumeTypes.ToList(),
				$"Failed to get project's volume types",
				new List<VolumeTypeDetails>());
		}

		private IList<ServerGroupDetails> GetServerGroups_NoThrow()
		{
			return CallNoThrow(
				() => Project.ServerGroups.ToList(),
				$"Failed to get project's server groups",
				new List<ServerGroupDetails>());
		}

		private IList<AvailabilityZoneDetails> GetAvailabilityZones_NoThrow()
		{
			return CallNoThrow(
				() => Project.AvailabilityZones.ToList(),
				$"Failed to get project's availability zones",
				new List<AvailabilityZoneDetails>());
		}

		private IList<SecurityGroupDetails> GetSecurityGroups_NoThrow()
		{
			return CallNoThrow(
				() => Project.SecurityGroups.ToList(),
				$"Failed to get project's security groups",
				new List<SecurityGroupDetails>());
		}
	}
}
