using Common;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Models.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Daldario.Virtualization.Nutanix.Models;
using HostInfoDtoV2 = Daldario.Virtualization.Nutanix.Models.V2.HostInfoDtoV2;
using VmInfoDtoV2 = Daldario.Viis.Hypervisors.Nutanix.Models.V20.VmInfoDtoV2;
using ClusterInfoDtoV2 = Daldario.Virtualization.Nutanix.Models.V2.ClusterInfoDtoV2;
using System.Diagnostics.CodeAnalysis;

namespace Daldario.Virtualization.Nutanix
{
    public partial class NutanixServiceFacade
        : IVirtualizationServiceFacade
    {
        /// <summary>
        /// Static and shared by every facade instance, so replacing it changes which client every
        /// later Connect call creates.
        /// </summary>
        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        internal static Func<ServiceAddress, string, string, IComponentLogger, INutanixApiClient> ClientFactory
            = (address, username, password, logger) => new NutanixApiClient(address, username, password, logger);

        /// <summary>
        /// Connect must run before the inventory and update methods, because they dereference
        /// _apiClient, _rootObject and _address without checking them. Inventory is read either
        /// through the V2 API (Prism Element) or the V3 API (Prism Central), depending on what the
        /// client detects. Objects are produced as a root, then clusters, hosts and VMs linked by
        /// ParentId, with each parent emitted before its children. GetUpdates feeds each full
        /// snapshot into an InventoryUpdatesHandler, which is initialized from the first snapshot.
        /// Sync-over-async calls with GetResult block the caller throughout.
        /// </summary>
        private readonly IComponentLogger _logger;
        private readonly InventoryUpdatesHandler _inventoryUpdatesHandler;

        private INutanixApiClient _apiClient;
        private InventoryObject _rootObject;
        private ServiceAddress _address;
        /// <summary>
        /// Stays null if SetServiceVersion failed or found no parsable version.
        /// </summary>
        private string _version;

        public NutanixServiceFacade(IComponentLogger parentLogger)
        {
            _logger = parentLogger.CreateChildLogger(GetType());
            _inventoryUpdatesHandler = new InventoryUpdatesHandler();
        }

        /// <summary>
        /// Builds a new object on every read, so it reflects _version as it stands at that moment.
        /// </summary>
        public VirtualizationServiceInfo ServiceInfo => new VirtualizationServiceInfo
        {
            Name = "Nutanix Prism",
            Version = _version,
        };

        public void Connect(ServiceAddress address, string username, string password)
        {
            HandleExceptions(() =>
            {
                _address = address;
                _rootObject = new InventoryObject
                {
                    Id = "nutanix_root",
                    Type = InventoryObjectType.Root,
                    Properties =
                    {
                        [PropertyKey.Address] = _address.ToString(),
                    }
                };

                _apiClient = ClientFactory(address, username, password, _logger);
                // Blocks until the version lookup finishes; that method logs and swallows its own
                // failures, so an unknown version never makes Connect fail.
                SetServiceVersion().GetAwaiter().GetResult();
            });
        }

        public void Disconnect()
        {
            // After this, the inventory methods cannot be used until Connect runs again.
            _rootObject = null;

            if (_apiClient != null)
            {
                _apiClient.Dispose();
                _apiClient = null;
            }
        }

        public IReadOnlyCollection<InventoryObject> GetInventoryObjects()
        {
            // ToArray forces the lazy iterators to run here, so API errors raised during
            // enumeration occur inside HandleExceptions.
            return HandleExceptions(() => GetInventoryObjectsImpl().ToArray());
        }

        private IEnumerable<InventoryObject> GetInventoryObjectsImpl()
        {
            // The environment is detected again on every call, so each snapshot costs at least one
            // extra API round trip.
            NutanixEnvironmentType environment = _apiClient.DetectEnvironment().GetAwaiter().GetResult();
            switch (environment)
            {
                case NutanixEnvironmentType.PrismElement:
                    return GetInventoryObjectsV2();
                case NutanixEnvironmentType.PrismCentral:
                    return GetInventoryObjectsV3();
                default:
                    throw new ArgumentOutOfRangeException(nameof(environment), environment, null);
            }
        }

        public IReadOnlyCollection<Update> GetUpdates()
        {
            // Both branches use this one snapshot, so the handler is never initialized from one
            // read and then compared with a different one.
            var inventoryObjects = GetInventoryObjects();
            if (!_inventoryUpdatesHandler.IsInitialized)
            {
                _inventoryUpdatesHandler.Initialize(inventoryObjects);
                _logger.Trace("InventoryUpdatesHandler initialized");
            }

            return _inventoryUpdatesHandler.GetUpdates(inventoryObjects);
        }

        public void Dispose()
        {
            Disconnect();
        }

        #region V2
        /// <summary>
        /// Prism Element exposes no cluster hierarchy here, so a single synthetic cluster with a
        /// fixed Id, named after the connection address, parents every host.
        /// </summary>
        private IEnumerable<InventoryObject> GetInventoryObjectsV2()
        {
            yield return _rootObject;

            var clusterObject = new InventoryObject
            {
                Id = "__nutanix_cluster",
                Type = InventoryObjectType.Cluster,
                ParentId = _rootObject.Id,
                Properties = new Dictionary<PropertyKey, string>
                {
                    [PropertyKey.Name] = _address.ToString(),
                }
            };
            yield return clusterObject;

            // Hosts with no hypervisor address are skipped. ToDictionary throws if two hosts share
            // a Uuid.
            var hosts = _apiClient.GetHostsV2Async().GetAwaiter().GetResult()
                .Where(x => x.HypervisorAddress != null)
                .ToDictionary(x => x.Uuid);

            // VMs with no host, or whose host was filtered out above, are dropped. The lookup is
            // keyed by the host object itself, so the indexer below must receive that same
            // instance from hosts.Values.
            var vmsByHost = _apiClient.GetVirtualMachinesV2Async(false).GetAwaiter().GetResult()
                .Where(x => x.HostUuid != null && hosts.ContainsKey(x.HostUuid))
                .ToLookup(x => hosts[x.HostUuid]);

            foreach (HostInfoDtoV2 host in hosts.Values)
            {
                var hostObject = new InventoryObject
                {
                    Id = host.Uuid,
                    Type = InventoryObjectType.Host,
                    ParentId = clusterObject.Id,
                    Properties =
                    {
                        [PropertyKey.Address] = host.HypervisorAddress,
                        [PropertyKey.NumberOfCores] = host.NumCpuCores.GetPositiveValueOrDefault(1).ToString(),
                        [PropertyKey.NumberOfProcessors] = host.NumCpuSockets.GetPositiveValueOrDefault(1).ToString(),
                    }
                };
                yield return hostObject;

                // A lookup returns an empty sequence for a missing key, so a host with no VMs
                // yields nothing here and does not throw.
                foreach (VmInfoDtoV2 vm in vmsByHost[host])
                {
                    var vmObject = new InventoryObject
                    {
                        Id = vm.Uuid,
                        Type = InventoryObjectType.VirtualMachine,
                        ParentId = hostObject.Id,
                        Properties =
                        {
                            [PropertyKey.Uuid] = vm.Uuid,
                            [PropertyKey.Name] = vm.Name,
                        }
                    };
                    yield return vmObject;
                }
            }
        }
        #endregion

        #region V3
        /// <summary>
        /// Clusters come from the hosts that survive the filter, so a cluster with no such host is
        /// never emitted. Hosts without a hypervisor IP and VMs placed on unknown hosts are
        /// dropped.
        /// </summary>
        private IEnumerable<InventoryObject> GetInventoryObjectsV3()
        {
            yield return _rootObject;

            // Clusters without a status name are filtered out; ToDictionary throws on a duplicate
            // Uuid.
            var clusterUuidToClusterMapping = _apiClient.GetClustersV3Async().GetAwaiter().GetResult()
                .Where(x => x.Status?.Name != null)
                .ToDictionary(x => x.Metadata.Uuid);

            var hostUuidToHostMapping = _apiClient.GetHostsV3Async().GetAwaiter().GetResult()
                .Where(x => x.Status?.Resources?.Hypervisor?.Ip != null)
                .ToDictionary(x => x.Metadata.Uuid);

            var vmsByHostUuid = _apiClient.GetVirtualMachinesV3Async().GetAwaiter().GetResult()
                .Where(x => x.Status?.Resources?.HostReference != null && hostUuidToHostMapping.ContainsKey(x.Status.Resources.HostReference.Uuid))
                .ToLookup(x => x.Status.Resources.HostReference.Uuid);

            // Groups hosts by the Uuid of their cluster reference; this requires each remaining
            // host's ClusterReference to be non-null.
            var by = hostUuidToHostMapping.Values.ToLookup(x => x.Status.ClusterReference.Uuid);
            foreach (var hosts in by)
            {
                // Requires each host's cluster to be in the filtered map; otherwise the indexer
                // throws KeyNotFoundException and enumeration stops.
                var cluster = clusterUuidToClusterMapping[hosts.Key];
                var clusterObject = new InventoryObject
                {
                    Id = cluster.Metadata.Uuid,
                    Type = InventoryObjectType.Cluster,
                    ParentId = _rootObject.Id,
                    Properties =
                    {
                        [PropertyKey.Name] = cluster.Status.Name,
                    }
                };
                yield return clusterObject;

                foreach (HostInfoDtoV3 host in hosts)
                {
                    var hostObject = new InventoryObject
                    {
                        Id = host.Metadata.Uuid,
                        Type = InventoryObjectType.Host,
                        ParentId = clusterObject.Id,
                        Properties =
                        {
                            [PropertyKey.Address] = host.Status.Resources.Hypervisor.Ip,
                            [PropertyKey.NumberOfCores] = host.Status.Resources.NumCpuCores.GetPositiveValueOrDefault(1).ToString(),
                            [PropertyKey.NumberOfProcessors] = host.Status.Resources.NumCpuSockets.GetPositiveValueOrDefault(1).ToString(),
                        }
                    };
                    yield return hostObject;

                    foreach (VmInfoDtoV3 vm in vmsByHostUuid[host.Metadata.Uuid])
                    {
                        var vmObject = new InventoryObject
                        {
                            Id = vm.Metadata.Uuid,
                            Type = InventoryObjectType.VirtualMachine,
                            ParentId = hostObject.Id,
                            Properties =
                            {
                                [PropertyKey.Uuid] = vm.Metadata.Uuid,
                                [PropertyKey.Name] = vm.Status.Name,
                            }
                        };
                        yield return vmObject;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Any failure, including environment detection, is logged as a warning and leaves _version
        /// unchanged.
        /// </summary>
        private async Task SetServiceVersion()
        {
            try
            {
                // Detection is blocked on synchronously inside this async method, so Connect waits
                // on it directly.
                NutanixEnvironmentType environment = _apiClient.DetectEnvironment().GetAwaiter().GetResult();
                switch (environment)
                {
                    case NutanixEnvironmentType.PrismElement:
                        _version = await GetVersionV2();
                        _logger.Debug("Got version from V2: " + _version);
                        break;
                    case NutanixEnvironmentType.PrismCentral:
                        _version = await GetVersionV3();
                        _logger.Debug("Got version from V3: " + _version);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(environment), environment, null);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Cannot get service version");
            }
        }

        private async Task<string> GetVersionV2()
        {
            ClusterInfoDtoV2[] clusters = await _apiClient.GetClustersV2Async().ConfigureAwait(false);
            return GetServiceVersion(
                clusters.Select(c => c.Version));
        }

        private async Task<string> GetVersionV3()
        {
            ClusterInfoDtoV3[] clusters = await _apiClient.GetClustersV3Async().ConfigureAwait(false);
            return GetServiceVersion(
                clusters.Select(c => c.Status?.Resources?.Config?.Build?.Version));
        }

        /// <summary>
        /// Parses each string with System.Version and returns the original text of the highest
        /// value. For "5.20.1" and "6.5" it returns "6.5". Blank strings, and strings Version
        /// rejects such as "6" or "abc", are skipped; a rejected string is logged as a warning.
        /// With nothing left, FirstOrDefault gives the default tuple, so the result is null.
        /// </summary>
        private string GetServiceVersion(IEnumerable<string> availableVersions)
        {
            var unique = availableVersions
                .Select(version => {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(version))
                        {
                            return (StringVersion: version, VersionInfo: new Version(version));
                        }
                        return (StringVersion: null, VersionInfo: null);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, "Cannot parse api version");
                        return (StringVersion: null, VersionInfo: null);
                    }
                })
                .Where(v => v != (null, null));

            var ordered = unique.OrderByDescending(v => v.VersionInfo);
            var selected = ordered.FirstOrDefault();
            return selected.StringVersion;
        }

        /// <summary>
        /// Adapts an Action to the generic, value-returning overload by returning null, so both
        /// forms share one exception path.
        /// </summary>
        private void HandleExceptions(Action action)
        {
            HandleExceptions<object>(() =>
            {
                action();
                return null;
            });
        }
    }
}
