using System.Diagnostics.CodeAnalysis;

namespace Daldario.Viis.Hypervisors.VmWare
{
	/// <summary>
	/// Member names match the server's managed object type names, so renaming them breaks lookups
	/// by name.
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")] // It's an ignore because that's the naming used by the VmWare connector
	public enum VmWareObjectType
	{
		/// <summary>
		/// Default value that names no server object type.
		/// </summary>
		Undefined,
		ContainerView,
		Datastore,
		Network,
		OpaqueNetwork,
		DistributedVirtualSwitch,
		DistributedVirtualPortgroup,
		ComputeResource,
		ClusterComputeResource,
		ResourcePool,
		Datacenter,
		Folder,
		VirtualMachine,
		HostSystem,
		Task,
		ManagedEntity,
		AuthorizationManager,
		HostAutoStartManager
	}
}
