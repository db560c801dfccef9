/*
 * Wraps one VMware host reached through a vCenter session, answering inventory and state questions
 * with property-collector queries that start at the host's managed object reference. Networks come
 * from one shared query over the host's "network" property, which is re-run after each
 * invalidation interval and then split by object type into regular, opaque and distributed port
 * group collections. Datastores, machines, resource pool and VM folder are re-queried on every
 * access, while the datacenter reference goes through CachedValueContext with the _datacenter
 * field. Connect and Disconnect do nothing, and VM and file deletions run as jobs that log through
 * the host's child logger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using Common;
using Common.Extensions;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.VmWare.Deployment;
using Daldario.Viis.Hypervisors.VmWare.Extensions;
using VimApi;
using Configuration;

namespace Daldario.Viis.Hypervisors.VmWare
{
	/// <summary>
	/// Represents a VMware host in a virtual infrastructure.
	/// </summary>
	public class Host : IVirtualInfrastructureEx, IHypervisor
	{
		/// <summary>
		/// With 10 attempts and OneHundredPercent, each deletion attempt adds 100 / 10 = 10 to
		/// progress, and a CannotDeleteFile failure waits 4000 ms before the next try, so a file
		/// that stays locked costs about 40 seconds before the last error is thrown.
		/// </summary>
		private const int FileDeletionMaxAttemptsCount = 10;
		private const int FileDeletionAttemptsTimeoutMsec = 4000;
		private const int OneHundredPercent = 100;

		/// <summary>
		/// Each cache rebuilds its collection from the shared network query once
		/// VmWareQueryParameters.ResultInvalidationInterval has passed.
		/// </summary>
		private readonly InvalidatableCachedValue<ReadOnlyCollection<Network>> _cachedRegularNetworks;
		private readonly InvalidatableCachedValue<ReadOnlyCollection<OpaqueNetwork>> _cachedOpaqueNetworks;

		private readonly InvalidatableCachedValue<ReadOnlyCollection<DistributedPortGroupNetwork>> _cachedDistributedPortGroupNetworks;

		private readonly ISshClientFactory _sshClientFactory;

		private readonly IConfigDataProvider _configDataProvider;

		private readonly IComponentLogger _logger;

		public Host(
			VCenterSession vCenterSession,
			ManagedObjectReference hostReference,
			string hostName,
			ISshClientFactory sshClientFactory,
			IConfigDataProvider configDataProvider,
			IComponentLogger parentComponentLogger)
		{
			_sshClientFactory = sshClientFactory;

			_configDataProvider = configDataProvider;

			// NOTE: It's really important to use parent child logger. Otherwise,
			// two way linkage between parent and child will not be enabled,
			// which in general can lead to LOSS OF CHANGING PARAMETERS between VIIS_MODULES.
			_logger = parentComponentLogger.CreateChildLogger(
				typeof(Host),
				hostName);

			ManagedObjectReference = hostReference;

			Session = vCenterSession;

			Name = hostName;

			_sshClientFactory = sshClientFactory;

			_configDataProvider = configDataProvider;

			// NOTE: It's really important to use parent child logger. Otherwise,
			// two way linkage between parent and child will not be enabled,
			// which in general can lead to LOSS OF CHANGING PARAMETERS between VIIS_MODULES.
			_logger = parentComponentLogger.CreateChildLogger(
				typeof(Host),
				hostName);

			// Runs once, blocking on GetResult, so the late-binding port group keys stay fixed for
			// the object's lifetime even though the network caches refresh. When no distributed
			// port groups come back, the null-conditional leaves dynamicPortgroups null, and every
			// filter below then treats each network as non-dynamic through "?? false".
			var dvsConfigTarget = Session.Service.QueryDvsConfigTargetAsync(Session.Content.dvSwitchManager, ManagedObjectReference, null).GetResult();

			var dynamicPortgroups = dvsConfigTarget
				.distributedVirtualPortgroup?
				.Where(dvProtgroupInfo => dvProtgroupInfo.portgroupType == "lateBinding")
				.Select(dvProtgroupInfo => dvProtgroupInfo.portgroupKey)
				.ToArray();

			// Fetches name and tag for every network attached to the host, dropping uplink port
			// groups (judged from their tags) and late-binding port groups; the three typed caches
			// below read this one, so they share a single server query per interval.
			var cachedNetworkReferenceQueryResults =
				new InvalidatableCachedValue<ReadOnlyCollection<ObjectContent>>(
					() => QueryBuilder
						.StartFromRootObject(ManagedObjectReference)
						.ExploreTraversalPath(
							TraversePath.StartFrom(VmWareObjectType.HostSystem, "network"))
						.SelectPropertyValues(
							VmWareObjectType.Network,
							new[] { "name", "tag" })
						.PerformQueryOn(Session)
						.Where(objectContent =>
						{
							var isDynamicPortGroup = dynamicPortgroups?.Contains(objectContent.obj.Value) ?? false;
							return !objectContent.obj.IsUplinkPortGroup(objectContent.GetPropertyValue<Tag[]>("tag")) && !isDynamicPortGroup;
						})
						.ToReadOnlyCollection(),
					VmWareQueryParameters.ResultInvalidationInterval);

			_cachedRegularNetworks =
				new InvalidatableCachedValue<ReadOnlyCollection<Network>>(
					() => cachedNetworkReferenceQueryResults
						.Value
						.Where(queryResult =>
						{
							// Keeps only plain Network objects, so each network reference lands in
							// at most one of the three typed caches.
							var isDynamicPortGroup = dynamicPortgroups?.Contains(queryResult.obj.Value) ?? false;
							return queryResult.obj.Is(VmWareObjectType.Network) && !isDynamicPortGroup;
						})
						.Select(regularNetworkQueryResult =>
							new Network(
								regularNetworkQueryResult.obj,
								regularNetworkQueryResult.GetPropertyValue<string>("name")))
						.ToReadOnlyCollection(), VmWareQueryParameters.ResultInvalidationInterval);

			_cachedOpaqueNetworks =
				new InvalidatableCachedValue<ReadOnlyCollection<OpaqueNetwork>>(
					() => cachedNetworkReferenceQueryResults
						.Value
						.Where(queryResult =>
						{
							var isDynamicPortGroup = dynamicPortgroups?.Contains(queryResult.obj.Value) ?? false;
							return queryResult.obj.Is(VmWareObjectType.OpaqueNetwork) && !isDynamicPortGroup;
						})
						.SelectNoThrow(
							x => OpaqueNetwork.Initialize(x.obj, Session),
							(objectContent, ex) => _logger.Warn(ex, $"Failed to initialize opaque network: '{objectContent.obj.Value}'"))
						.ToReadOnlyCollection(),
					VmWareQueryParameters.ResultInvalidationInterval);

			_cachedDistributedPortGroupNetworks =
				new InvalidatableCachedValue<ReadOnlyCollection<DistributedPortGroupNetwork>>(
					() => cachedNetworkReferenceQueryResults
						.Value
						.Where(queryResult =>
						{
							var isDynamicPortGroup = dynamicPortgroups?.Contains(queryResult.obj.Value) ?? false;
							return queryResult.obj.Is(VmWareObjectType.DistributedVirtualPortgroup) && !isDynamicPortGroup;
						})
						.SelectNoThrow(
							distributedPortNetworkQueryResult =>
								DistributedPortGroupNetwork.Initialize(distributedPortNetworkQueryResult.obj, Session),
							(distributedPortNetwork, ex) => _logger.Warn(ex, $"Failed to initialize distributed port network: '{distributedPortNetwork.obj.Value}'"))
						.ToReadOnlyCollection(),
					VmWareQueryParameters.ResultInvalidationInterval);
		}

		/// <summary>
		/// The managed object reference value serves as the identifier.
		/// </summary>
		public string Id => ManagedObjectReference.Value;

		/// <summary>
		/// A single host manages no other hosts, so this is always empty.
		/// </summary>
		public IEnumerable<IVirtualInfrastructureEx> ManagedHosts => Enumerable.Empty<IVirtualInfrastructureEx>();

		public void Connect()
		{
			// Does nothing
		}

		/// <summary>
		/// Reports connected whatever the session's state, matching the no-op Connect and
		/// Disconnect.
		/// </summary>
		public bool IsConnected => true;

		public void Disconnect()
		{
			// Does nothing
		}

		public virtual void Dispose() => Disconnect();

		public string Name { get; }

		public HypervisorType HypervisorType => HypervisorType.VmWare;

		public HypervisorState HypervisorState
		{
			get
			{
				// Reads "runtime" once into a local so the maintenance, power and connection
				// checks all see the same snapshot.
				var runtimeInfo = RuntimeInfo;

				// Maintenance mode wins over power state: a powered-on host in maintenance reports
				// Maintenance.
				if (runtimeInfo.inMaintenanceMode)
				{
					return HypervisorState.Maintenance;
				}

				switch (runtimeInfo.powerState)
				{
					case HostSystemPowerState.poweredOff:
					case HostSystemPowerState.standBy:
						return HypervisorState.Offline;

					case HostSystemPowerState.poweredOn:
						return HypervisorState.Online;

					// An unknown power state counts as Offline only when vCenter also reports the
					// host disconnected or not responding; otherwise it stays Unknown.
					case HostSystemPowerState.unknown:

						if (runtimeInfo.connectionState == HostSystemConnectionState.disconnected ||
						    runtimeInfo.connectionState == HostSystemConnectionState.notResponding)
						{
							return HypervisorState.Offline;
						}

						return HypervisorState.Unknown;

					default:
						return HypervisorState.Unknown;
				}
			}
		}

		public long AvailablePhysicalMemory
		{
			get
			{
				// Combines two sources: the root resource pool's memory still unreserved for VMs,
				// and host hardware size minus current usage.
				var rootResourcePoolRuntimeInfo = RootResourcePoolReference.GetPropertyValue<ResourcePoolRuntimeInfo>(
					VmWareObjectType.ResourcePool, "runtime", Session);

				var hostSummary = GetHostProperty<HostListSummary>("summary");

				var totalPhysicalMemory = hostSummary?.hardware?.memorySize;
				var overallMemoryUsageMbOrNull = hostSummary?.quickStats?.overallMemoryUsage;
				var unreservedMemoryBytesOrNull = rootResourcePoolRuntimeInfo?.memory?.unreservedForVm;

				// Usage comes in megabytes and is scaled to bytes; lifted nullable arithmetic
				// carries any null through to freeMemoryOrNull.
				var overallMemoryUsageOrNull = overallMemoryUsageMbOrNull * 1024 * 1024;

				var freeMemoryOrNull = totalPhysicalMemory - overallMemoryUsageOrNull;

				// True only when all three raw values are non-null and left unchanged by
				// GetPositiveValueOrDefault.
				var isUnReservedForVmsValid =
					unreservedMemoryBytesOrNull == unreservedMemoryBytesOrNull.GetPositiveValueOrDefault()
					&& totalPhysicalMemory == totalPhysicalMemory.GetPositiveValueOrDefault()
					&& overallMemoryUsageMbOrNull == overallMemoryUsageMbOrNull.GetPositiveValueOrDefault();

				var unReservedForVms =
					unreservedMemoryBytesOrNull.GetPositiveValueOrDefault();

				var freeMemory =
					freeMemoryOrNull.GetPositiveValueOrDefault();

				// Example: total 68719476736 bytes, usage 16384 MB (17179869184 bytes), free
				// 51539607552, unreserved 42949672960; all valid, so the smaller value,
				// 42949672960, is returned.
				if (isUnReservedForVmsValid)
				{
					return Math.Min(unReservedForVms, freeMemory);
				}

				// Fallback order when the values are not all valid: unreserved memory if present,
				// then hardware-minus-usage if computable, else 0.
				if (unreservedMemoryBytesOrNull != null)
				{
					return unReservedForVms;
				}

				if (freeMemoryOrNull != null)
				{
					return freeMemory;
				}

				return 0;
			}
		}

		/// <summary>
		/// Runs a fresh query on each access and keeps only datastores whose summary marks them
		/// accessible; a datastore whose Datastore construction throws is logged as a warning.
		/// </summary>
		public IList<IVirtualDisk> Disks =>
			QueryBuilder
				.StartFromRootObject(ManagedObjectReference)
				.ExploreTraversalPath(
					TraversePath.StartFrom(VmWareObjectType.HostSystem, "datastore"))
				.SelectPropertyValues(VmWareObjectType.Datastore, "summary")
				.PerformQueryOn(Session)
				.Where(objectContent => objectContent.GetPropertyValue<DatastoreSummary>("summary").accessible)
				.SelectNoThrow(
					objectContent => new Datastore(this, objectContent.obj),
					(objectContent, ex) => _logger.Warn(ex, $"Failed to initialize datastore: '{objectContent.obj.Value}'")
				)
				.Cast<IVirtualDisk>()
				.ToList();

		/// <summary>
		/// Concatenates in a fixed order: regular, then opaque, then distributed port group
		/// networks.
		/// </summary>
		public IList<IVirtualNetwork> Networks => GetRegularNetworks().Concat(GetOpaqueNetworks()).Concat(GetDistributedPortGroupNetworks()).Cast<IVirtualNetwork>().ToList();

		public ReadOnlyCollection<Network> GetRegularNetworks() => _cachedRegularNetworks.Value;

		public ReadOnlyCollection<OpaqueNetwork> GetOpaqueNetworks() => _cachedOpaqueNetworks.Value;

		public ReadOnlyCollection<DistributedPortGroupNetwork> GetDistributedPortGroupNetworks() => _cachedDistributedPortGroupNetworks.Value;

		public IList<IVirtualMachine> Machines => VirtualMachines.Cast<IVirtualMachine>().ToList();
		public IDeploymentToken CreateDeploymentToken()
		{
			return VmWareDeploymentStepsProvider.CreateDeploymentToken(this, _sshClientFactory,
				_configDataProvider, _logger);
		}

		/// <summary>
		/// The machine is first made stopped, then deleted. The cast to VirtualMachine runs only
		/// inside the delete step, so a machine of another IVirtualMachine type fails there with
		/// InvalidCastException rather than at call time.
		/// </summary>
		public IJob DeleteVirtualMachine(IVirtualMachine virtualMachine)
		{
			// Running a queue of tasks to implement strict sequential.
			return JobQueueProcessor.Start(
				new Func<IJob>[]
				{
					() => virtualMachine.EnsureIsStopped(_logger),
					() => new DeleteVirtualMachineStep(() => Session, () => (VirtualMachine)virtualMachine, _logger)
						.Run(new NoSettingsProvider())
				},
				_logger);
		}

		[JsonIgnore]
		public VCenterSession Session { get; }

		/// <summary>
		/// Walks from the host to its parent, which may be a ComputeResource or a
		/// ClusterComputeResource, hence both selections. Single throws unless exactly one resource
		/// pool comes back, and every access issues a new query.
		/// </summary>
		[JsonIgnore]
		public VimApi.ManagedObjectReference RootResourcePoolReference => QueryBuilder
			.StartFromRootObject(ManagedObjectReference)
			.ExploreTraversalPath(
				TraversePath.StartFrom(VmWareObjectType.HostSystem, "parent")
			)
			.SelectPropertyValues(VmWareObjectType.ComputeResource, "resourcePool")
			.SelectPropertyValues(VmWareObjectType.ClusterComputeResource, "resourcePool")
			.PerformQueryOn(Session)
			.Select(objectContent => objectContent.GetPropertyValue<VimApi.ManagedObjectReference>("resourcePool"))
			.Single();

		/// <summary>
		/// Starts from RootResourcePoolReference (itself a query), climbs to the compute resource
		/// and then through folder parents until a Datacenter is reached, and returns that
		/// datacenter's vmFolder.
		/// </summary>
		[JsonIgnore]
		public VimApi.ManagedObjectReference VmFolder => QueryBuilder
			.StartFromRootObject(RootResourcePoolReference)
			.ExploreTraversalPath(
				TraversePath.StartFrom(VmWareObjectType.ResourcePool, "parent")
					.CreateFork(
						TraversePath.StartFrom(VmWareObjectType.ComputeResource, "parent")
							.ProlongTo(VmWareObjectType.Folder, "parent", withWaitUpdateOption: true),
						TraversePath.StartFrom(VmWareObjectType.ClusterComputeResource, "parent")
							.ProlongTo(VmWareObjectType.Folder, "parent", withWaitUpdateOption: true)
					)
			)
			.SelectPropertyValues(VmWareObjectType.Datacenter, "vmFolder")
			.PerformQueryOn(Session)
			.Single()
			.GetPropertyValue<VimApi.ManagedObjectReference>("vmFolder");

		[JsonIgnore]
		public ManagedObjectReference ManagedObjectReference { get; }

		[JsonIgnore]
		public HostConfigManager ConfigManager => GetHostProperty<HostConfigManager>("configManager");

		[JsonIgnore]
		public ManagedObjectReference Parent => GetHostProperty<ManagedObjectReference>("parent");

		/// <summary>
		/// Wraps a retry loop in a started TaskJob that reports progress and rethrows the last
		/// failure.
		/// </summary>
		public IJob DeleteFile(string filePath)
		{
			// This function deletes a file
			return new TaskJob("Delete vmWare file",
				(progressToken, cancellationToken) =>
				{
					// Since vmWare task of deleting a file can potentially be completed with an error if file is used by another service,
					// we need to retry the task in case of an error.
					var maxAttemptsCount = FileDeletionMaxAttemptsCount;
					var taskFinished = false;
					var progressDelta = OneHundredPercent / maxAttemptsCount;

					IJob taskExecutionResult = new FailedJob(new InvalidOperationException("vmWare task has not been initialized"));

					// The pre-decrement runs the body for counter values 9 down to 0, so at most
					// ten attempts; any success or any fault other than CannotDeleteFile ends the
					// loop after one pass.
					while (--maxAttemptsCount >= 0 && !taskFinished)
					{
						var managedReference = Session.Service.DeleteDatastoreFile_TaskAsync(Session.Content.fileManager, filePath, Datacenter).GetResult();
						taskExecutionResult = VmWareTask.Create(Session, managedReference).WaitCompletion();

						taskFinished = true;

						// The cast assumes a failed VmWareTask carries a VmWareTaskException; only
						// the CannotDeleteFile fault triggers a wait and retry.
						if (taskExecutionResult.IsFailed() &&
						    ((VmWareTaskException)taskExecutionResult.Exception).FaultDescriptor.fault is CannotDeleteFile)
						{
							Thread.Sleep(FileDeletionAttemptsTimeoutMsec);
							taskFinished = false;
						}

						// Example: a file deleted on the third attempt leaves progress at 3 × 10 =
						// 30.
						progressToken.Progress += progressDelta;
					}

					// Reached after a non-retryable failure or after all attempts ended with
					// CannotDeleteFile; the placeholder FailedJob is always replaced because the
					// loop body runs at least once.
					if (taskExecutionResult.IsFailed())
					{
						throw taskExecutionResult.Exception;
					}
				}, _logger).Start();
		}

		// Collects all VMware virtual machines. As a part of the procedure, collects version of SVM for each VM from 'vAppConfig' properties
		private IEnumerable<VirtualMachine> VirtualMachines =>
			QueryBuilder
				.StartFromRootObject(ManagedObjectReference)
				.ExploreTraversalPath(TraversePath.StartFrom(VmWareObjectType.HostSystem, "vm"))
				.SelectPropertyValues(VmWareObjectType.VirtualMachine, new[] { "name", "config.vAppConfig.product" })
				.PerformQueryOn(Session)
				.SelectNoThrow(
					objectContent =>
					{
						// Picks the first vApp product whose fullVersion begins with
						// SvmFullVersionPrefix using an ordinal comparison; machines without vApp
						// config get an empty Maybe. new Version throws on a malformed version
						// string, and that error reaches the first stage's warning handler.
						var vAppProductInfo = objectContent
							.GetOptionalPropertyValue<VAppProductInfo[]>("config.vAppConfig.product")
							?.FirstOrDefault(product => product.fullVersion.StartsWith(SvmConstants.SvmFullVersionPrefix, StringComparison.Ordinal));

						return new
						{
							ObjectReference = objectContent.obj,
							SvmVersion = new Maybe<Version>(vAppProductInfo is null ? null : new Version(vAppProductInfo.version))
						};
					},
					(objectContent, ex) => _logger.Warn(ex, $"Failed to get VM: '{objectContent.obj.Value}'"))
				.SelectNoThrow(
					virtualMachineDescriptor =>
						new VirtualMachine(Session, this, virtualMachineDescriptor.ObjectReference, virtualMachineDescriptor.SvmVersion, _logger),
					(virtualMachineDescriptor, ex) => _logger.Warn(ex, $"Failed to initialize VM: '{virtualMachineDescriptor.ObjectReference.Value}'"));

		/// <summary>
		/// The datacenter is needed as an argument by DeleteDatastoreFile_TaskAsync in DeleteFile.
		/// </summary>
		private ManagedObjectReference Datacenter =>
			CachedValueContext.GetValue(ref _datacenter, ExtractDatacenterReference);

		private HostRuntimeInfo RuntimeInfo => GetHostProperty<HostRuntimeInfo>("runtime");

		/// <summary>
		/// Follows the same parent path as VmFolder, but from the host itself, and returns the
		/// Datacenter object. The vmFolder property is selected only so the query yields the
		/// datacenter; its value is ignored.
		/// </summary>
		private ManagedObjectReference ExtractDatacenterReference() =>
			QueryBuilder
				.StartFromRootObject(ManagedObjectReference)
				.ExploreTraversalPath(
					TraversePath.StartFrom(VmWareObjectType.HostSystem, "parent")
					.CreateFork(
						TraversePath.StartFrom(VmWareObjectType.ComputeResource, "parent")
							.ProlongTo(VmWareObjectType.Folder, "parent", withWaitUpdateOption: true),
						TraversePath.StartFrom(VmWareObjectType.ClusterComputeResource, "parent")
							.ProlongTo(VmWareObjectType.Folder, "parent", withWaitUpdateOption: true)
					)
				)
				.SelectPropertyValues(VmWareObjectType.Datacenter, "vmFolder")
				.PerformQueryOn(Session)
				.Single()
				.obj;

		/// <summary>
		/// Each call reads the named property of this HostSystem through the session; callers such
		/// as HypervisorState should copy the result into a local rather than read it repeatedly.
		/// </summary>
		private T GetHostProperty<T>(string propertyName) => ManagedObjectReference.GetPropertyValue<T>(
			VmWareObjectType.HostSystem, propertyName, Session);

		private ManagedObjectReference _datacenter;
	}
}
