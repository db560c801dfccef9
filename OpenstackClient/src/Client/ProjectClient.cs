/*
 * Scopes an unscoped session cookie to one project through a Keystone token request. It reads that
 * token's service catalog and, for each requested service, picks an endpoint whose reported API
 * version one of its known client classes supports, then builds that client by reflection. The
 * public IProjectClient methods only forward to the matching service client. The token, the
 * endpoints and the client map are shared state, guarded by the base class's Lock.
 * UpdateProjectSessionCookie re-scopes the cookie and pushes the new token to the existing
 * clients. ReconnectServices re-reads the endpoints and rebuilds any client whose version or
 * address changed.
 */
using CertificateHelper.Interfaces;
using Daldario.VIIS.Logging;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Dto;
using OpenstackClient.Exceptions;
using OpenstackClient.Extensions;
using OpenstackClient.Interfaces;
using OpenstackClient.Interfaces.Extensions;
using OpenstackClient.Model;
using OpenstackClient.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace OpenstackClient.Client
{
	public sealed class ProjectClient : KeystoneServiceClientBase, IProjectClientEx
	{
		/// <summary>
		/// Static, so every ProjectClient shares it: a lookup of the same endpoint from another
		/// project can reuse the version found earlier instead of calling
		/// LoadServiceApiVersionAsync_NoLock again.
		/// </summary>
		private static readonly EndpointInfoCache EndpointInfoCache = new();

		/// <summary>
		/// Lookups go in both directions: TryGetPreferredEndpoint matches on the interface (Item1),
		/// and ReconnectServices matches on the ServiceType (Item2). Each array is in preference
		/// order, because the first entry whose version some endpoint reports wins. Each array
		/// currently holds a single candidate.
		/// </summary>
		private static readonly Dictionary<(Type, ServiceType), (string ApiVersion, Type ClientType)[]>
			AllSupportedServiceTypes = new Dictionary<(Type, ServiceType), (string, Type)[]>
			{
				[(typeof(IComputeServiceClient), ServiceType.Compute)] = new[] { ("v2.1", typeof(ComputeServiceClient)), },
				[(typeof(IGlanceServiceClient), ServiceType.Glance)]    = new[] { ("v2", typeof(GlanceServiceClient)), },
				[(typeof(INeutronServiceClient), ServiceType.Neutron)] = new[] { ("v2.0", typeof(NeutronServiceClient)), },
				[(typeof(ICinderServiceClient), ServiceType.Cinder)]   = new[] { ("v3", typeof(CinderServiceClient)), },
			};

		private readonly ICertificateValidator                                   _certificateValidator;
		private          string                                                  _unscopedSessionCookie;
		/// <summary>
		/// Starts empty and is replaced as a whole, never changed in place, in Connect and
		/// ReconnectServices. That lets GetEndpoints hand out the reference itself.
		/// </summary>
		private          IReadOnlyDictionary<ServiceType, Endpoint[]>            _endpoints = new Dictionary<ServiceType, Endpoint[]>();
		private          SessionToken                                            _sessionToken;
		/// <summary>
		/// Holds only clients that were created successfully. A requested service whose client
		/// failed has no key, so its forwarding methods throw through GetServiceClientOrThrow.
		/// </summary>
		private readonly IDictionary<ServiceType, IServiceClient>                _serviceClients = new Dictionary<ServiceType, IServiceClient>();
		public           ProjectDetails                                          ProjectDetails { get; }
		/// <summary>
		/// Recomputed under Lock on every read; it is not cached.
		/// </summary>
		public           ConnectionStatusInfo                                    ConnectionStatus => GetCumulativeConnectionStatus();

		public ProjectClient(Uri address, string? apiVersion, string unscopedSessionCookie, string? regionId, IEnumerable<ServiceType> servicesToConnect, ProjectDetails projectDetails, ICertificateValidator certificateValidator, IOpenstackSettingsProvider settingsProvider, IHttpExtensionsFactory httpExtensionsFactory, IComponentLogger parentLogger)
			: base(address, apiVersion, regionId, servicesToConnect, settingsProvider, httpExtensionsFactory, parentLogger.CreateChildLogger(typeof(ProjectClient), projectDetails.Id))
		{
			_certificateValidator = certificateValidator;
			ProjectDetails        = projectDetails;

			// Authentication and client creation run synchronously in the constructor. An
			// exception from the project-scoped token request propagates out of the constructor,
			// while a failure for a single service only leaves that service absent.
			Connect(unscopedSessionCookie);
		}

		public async Task<DomainDetails[]> GetDomainsAsync(IDictionary<string, string> parameters = null)
		{
			// Requests the "domains" list relative to the Keystone base address in chunks, using
			// each chunk's Links to continue. InvokeAndProcessError wraps the whole fetch.
			var domainsDtos = await InvokeAndProcessError(() => GetChunkedListItems<DomainDetailsListDto>(data => data.Links,
				HttpClient.BaseAddress, "domains", parameters)).ConfigureAwait(false);

			// Merges all chunks into one DTO and clears Links, so ToModel sees a single flat list.
			var domains = new DomainDetailsListDto
			{
				Domains  = domainsDtos.SelectMany(e => e.Domains).ToArray(),
				Links = null,
			};

			return domains.ToModel();
		}

		public IReadOnlyDictionary<ServiceType, Endpoint[]> GetEndpoints()
		{
			// Safe to return the reference because the field is only ever reassigned, so a caller
			// never sees a half-updated map.
			lock (Lock) return _endpoints;
		}

		public void UpdateProjectSessionCookie(string unscopedSessionCookie)
		{
			lock (Lock)
			{
				CheckConnectionNotDisposed_NoLock();
				Logger.Trace($"Updating session cookie: {Address}");
				_unscopedSessionCookie = unscopedSessionCookie;
				// The whole refresh runs under Lock: token, base cookie, state and every client's
				// cookie change together before another locked member can read them.
				var sessionToken = ConnectAsProject_NoLock(_unscopedSessionCookie);
				_sessionToken = sessionToken;
				var cookie = _sessionToken.AuthToken;
				UpdateSessionCookie_NoLock(cookie);
				SetConnectionState_NoLock(ConnectionState.Connected, ConnectionStateReason.None, string.Empty, null);
				// Only the cookie reaches the existing clients. Endpoints are not re-read here;
				// that happens in ReconnectServices.
				foreach (var serviceClientsValue in _serviceClients)
				{
					serviceClientsValue.Value.UpdateSessionCookie(cookie);
				}

				Logger.Trace($"Session cookie updated: {Address}");
			}
		}

		public void ReconnectServices()
		{
			lock (Lock)
			{
				// Endpoints are read from the current token and replace _endpoints, so recreated
				// clients and GetEndpoints use the current set.
				var endpointsByServiceType       = ExtractEndpointsFromToken(_sessionToken, SettingsProvider.EndpointInterfaceType);
				_endpoints                       = endpointsByServiceType;
				// Maps each interface type to its chosen endpoint, only for services whose
				// endpoint resolved. A service left out keeps its current client in
				// RecreateServiceIfNeeds.
				var requiredServiceInterfaceType = new Dictionary<Type, EndpointInfo>();
				foreach (var serviceType in ServicesToConnect)
				{
					try
					{
						// First throws for a requested ServiceType that has no entry in
						// AllSupportedServiceTypes. The catch logs it and moves on to the next
						// service.
						var interfaceType = AllSupportedServiceTypes.First(x => x.Key.Item2 == serviceType).Key.Item1;
						if (TryGetPreferredEndpoint(endpointsByServiceType, interfaceType, out var preferredEndpointInfo, out _))
						{
							requiredServiceInterfaceType[interfaceType] = preferredEndpointInfo;
						}
					}
					catch (Exception e)
					{
						Logger.Warn($"{nameof(ReconnectServices)}: Failed to get endpoint for type: {serviceType}: {e}");
					}
				}

				// Walks a copied key list because RecreateService_NoLock removes and re-adds
				// entries, and changing a Dictionary while enumerating it throws. Only services
				// that already have a client are handled; ones that failed in Connect are not
				// tried again here.
				foreach (var serviceType in _serviceClients.Keys.ToList())
				{
					switch (serviceType)
					{
						case ServiceType.Compute: RecreateService_NoLock<IComputeServiceClient>(serviceType, requiredServiceInterfaceType); break;
						case ServiceType.Glance: RecreateService_NoLock<IGlanceServiceClient>(serviceType, requiredServiceInterfaceType); break;
						case ServiceType.Neutron: RecreateService_NoLock<INeutronServiceClient>(serviceType, requiredServiceInterfaceType); break;
						case ServiceType.Cinder: RecreateService_NoLock<ICinderServiceClient>(serviceType, requiredServiceInterfaceType); break;
					}
				}
			}
		}

		private void RecreateService_NoLock<T>(ServiceType serviceType, Dictionary<Type, EndpointInfo> serviceInterfaceToEndpoint) where T : class, IServiceClient
		{
			// A stored client that is not a T makes this null, and the method returns without
			// touching it.
			var serviceClient = _serviceClients[serviceType] as T;
			if (serviceClient == null) return;
			// Example: a Compute client built for v2.1 at address A, while the new catalog
			// resolves Compute to v2.1 at address B. The client is disposed and nulled, then
			// removed and rebuilt from _endpoints, which ReconnectServices has just replaced.
			RecreateServiceIfNeeds(ref serviceClient, ref serviceInterfaceToEndpoint);
			if (serviceClient != null) return;
			_serviceClients.Remove(serviceType);
			// If creation fails, the key stays removed, so later Compute calls throw "service
			// client is not created" instead of using a disposed client.
			if (TryCreateService_NoLock(out T newClient)) _serviceClients[serviceType] = newClient;
		}

		private static void RecreateServiceIfNeeds<T>(ref T serviceClient, ref Dictionary<Type, EndpointInfo> serviceInterfaceToEndpoint) where T : class, IServiceClient
		{
			if (serviceClient == null) return;
			// No resolved endpoint for T means nothing changed, so the current client is kept.
			if (!serviceInterfaceToEndpoint.TryGetValue(typeof(T), out var endpointInfo)) return;
			if (serviceClient.ApiVersion != endpointInfo.ApiVersion || serviceClient.Address != endpointInfo.Endpoint.Address.Url)
			{
				serviceClient.Dispose();
				serviceClient = null;
			}
		}

		/// <summary>
		/// The network work (token request and catalog extraction) runs before Lock is taken. Only
		/// the state assignments and client creation happen inside it.
		/// </summary>
		private void Connect(string unscopedSessionCookie)
		{
			Logger.Trace($"Connecting: {Address}");
			var sessionToken           = ConnectAsProject_NoLock(unscopedSessionCookie);
			var endpointsByServiceType = ExtractEndpointsFromToken(sessionToken, SettingsProvider.EndpointInterfaceType);
			lock (Lock)
			{
				_unscopedSessionCookie = unscopedSessionCookie;
				_sessionToken          = sessionToken;
				_endpoints             = endpointsByServiceType;
				UpdateSessionCookie_NoLock(sessionToken.AuthToken);

				// Each service is tried on its own, in the order Compute, Glance, Neutron, Cinder.
				// One failing does not stop the others.
				if (ServicesToConnect.Contains(ServiceType.Compute) && TryCreateService_NoLock(out IComputeServiceClient computeClient))
				{
					_serviceClients[ServiceType.Compute] = computeClient;
				}

				if (ServicesToConnect.Contains(ServiceType.Glance) && TryCreateService_NoLock(out IGlanceServiceClient glanceClient))
				{
					_serviceClients[ServiceType.Glance] = glanceClient;
				}

				if (ServicesToConnect.Contains(ServiceType.Neutron) && TryCreateService_NoLock(out INeutronServiceClient neutronClient))
				{
					_serviceClients[ServiceType.Neutron] = neutronClient;
				}

				if (ServicesToConnect.Contains(ServiceType.Cinder) && TryCreateService_NoLock(out ICinderServiceClient cinderClient))
				{
					_serviceClients[ServiceType.Cinder] = cinderClient;
				}

				// The state is set to Connected even when some requested clients were not created.
				// GetCumulativeConnectionStatus walks only created clients, so those absent
				// services do not appear in it.
				SetConnectionState_NoLock(ConnectionState.Connected, ConnectionStateReason.None, string.Empty, null);
			}

			Logger.Trace($"Connected: {Address}");
		}

		private IComputeServiceClient GetComputeService()
		{
			return GetServiceClientOrThrow<IComputeServiceClient>(ServiceType.Compute, "Compute");
		}

		private ICinderServiceClient GetCinderService()
		{
			return GetServiceClientOrThrow<ICinderServiceClient>(ServiceType.Cinder, "Cinder");
		}

		private IGlanceServiceClient GetGlanceService()
		{
			return GetServiceClientOrThrow<IGlanceServiceClient>(ServiceType.Glance, "Glance");
		}

		private INeutronServiceClient GetNeutronService()
		{
			return GetServiceClientOrThrow<INeutronServiceClient>(ServiceType.Neutron, "Neutron");
		}

		private T GetServiceClientOrThrow<T>(ServiceType serviceType, string serviceName) where T : class, IServiceClient
		{
			// The missing-client case throws. A client stored under this key but of another type
			// gives null through the as cast.
			if (!_serviceClients.TryGetValue(serviceType, out var serviceClient)) throw new OpenstackConnectionException(serviceName + " service client is not created");
			return serviceClient as T;
		}

		private SessionToken ConnectAsProject_NoLock(string unscopedSessionCookie)
		{
			// Identity uses the "token" method with the unscoped cookie as the token id. Scope
			// names the project by its Id and its DomainId, so the returned token is bound to this
			// project.
			var authDto = new AuthDto
			{
				AuthDetails = new AuthDetailsDto
				{
					Identity = new AuthIdentityDto
					{
						Methods = new[] { "token" },
						Token   = new AuthIdentityTokenDto { Id = unscopedSessionCookie, },
					},
					Scope = new ScopeDto
					{
						Project = new ProjectScopedInfoDto
						{
							Domain = new DomainScopedInfoDto { Id = ProjectDetails.DomainId },
							Id = ProjectDetails.Id
						}
					}
				}
			};

			// Blocks on the async token request, so callers of Connect and
			// UpdateProjectSessionCookie wait for the network round trip. Under Lock in the
			// latter, other locked members wait as well.
			return CreateConnectionTokenAsync(authDto).GetAwaiter().GetResult();
		}

		private IReadOnlyDictionary<ServiceType, Endpoint[]> ExtractEndpointsFromToken(SessionToken sessionToken, EndpointInterfaceType endpointInterfaceType)
		{
			var serviceCatalogs = sessionToken.ServiceCatalogs;
			// A null ServiceCatalogs yields a null map, which TryGetPreferredEndpoint treats as
			// "no endpoints". Example: two Compute catalog entries with public and internal
			// endpoints in regions R1 and R2. With interface public and RegionId R1, the result is
			// Compute mapped to the public R1 endpoints only. An empty RegionId keeps every
			// region.
			return serviceCatalogs?.GroupBy(catalog => catalog.ServiceType)
				.Where(catalogGroup => ServicesToConnect.Any(e=> e == catalogGroup.Key))
				.ToDictionary(catalogGroup => catalogGroup.Key,
					catalogGroup => catalogGroup.Where(e => e.Endpoints != null)
						.SelectMany(catalog => catalog.Endpoints.Where(endpoint => endpoint.InterfaceType == endpointInterfaceType
							&& (string.IsNullOrEmpty(RegionId) || string.Equals(RegionId, endpoint.RegionId)))).ToArray());
		}

		private ConnectionStatusInfo GetCumulativeConnectionStatus()
		{
			lock (Lock)
			{
				var cumulativeStatus = base.ConnectionStatus;
				// A disconnected base state is returned without the per-service list.
				if (cumulativeStatus.ConnectionState == ConnectionState.Disconnected) return cumulativeStatus;
				CheckConnectionNotDisposed_NoLock();

				var services = new List<ServiceConnectionStatusInfo>();
				foreach (var serviceClient in _serviceClients.Values)
				{
					// A client with a LastError counts as Disconnected, with a reason derived from
					// that error. Every other created client counts as Connected.
					if (serviceClient.LastError != null)
					{
						services.Add(new ServiceConnectionStatusInfo(serviceClient.ServiceType,
							serviceClient.Address, serviceClient.Address.Scheme, serviceClient.ApiVersion, serviceClient.RegionId,
							ConnectionState.Disconnected, serviceClient.LastError.ToConnectionStateReason(), string.Empty, serviceClient.LastError));
					}
					else
					{
						services.Add(new ServiceConnectionStatusInfo(serviceClient.ServiceType,
							serviceClient.Address, serviceClient.Address.Scheme, serviceClient.ApiVersion, serviceClient.RegionId,
							ConnectionState.Connected, ConnectionStateReason.None, string.Empty, null));
					}
				}

				// The first non-connected service, in dictionary order, replaces the overall
				// state, reason and error. If none is found, the base status stands.
				var serviceConnectionStatusInfo = services.FirstOrDefault(e => e is { ConnectionState: not ConnectionState.Connected });
				if (serviceConnectionStatusInfo != null)
				{
					cumulativeStatus = new ConnectionStatusInfo(serviceConnectionStatusInfo.ConnectionState, serviceConnectionStatusInfo.ConnectionStateReason,
						string.Empty, serviceConnectionStatusInfo.LastError);
				}

				// The per-service list is attached in both cases, so callers can see which service
				// failed.
				cumulativeStatus.ServicesConnectionStatuses = services;
				return cumulativeStatus;
			}
		}

		private bool TryCreateService_NoLock<T>(out T service) where T : class, IServiceClient
		{
			service = null;
			// Reads _endpoints, so that field must already hold the current set. Connect and
			// ReconnectServices assign it before calling here.
			if (!TryGetPreferredEndpoint(_endpoints, typeof(T), out var endpointInfo, out var supportedServiceClass)) return false;

			try
			{
				// The concrete class must have a public constructor with exactly these nine
				// parameter types, in this order. If it does not, the call throws, the error is
				// logged and false is returned.
				service = (T)TypeDescriptor.CreateInstance(null, supportedServiceClass,
					new[]
					{
						typeof(Uri), typeof(string), typeof(string), typeof(string), typeof(ProjectDetails), typeof(ICertificateValidator), typeof(IOpenstackSettingsProvider),
						typeof(IHttpExtensionsFactory), typeof(IComponentLogger)
					},
					new object[]
					{
						endpointInfo.Endpoint.Address.Url, endpointInfo.ApiVersion, endpointInfo.Endpoint.RegionId, SessionCookie, ProjectDetails, _certificateValidator,
						SettingsProvider, HttpExtensionsFactory, Logger
					});
				if (service == null) return false;
				// SessionCookie is the scoped token set through UpdateSessionCookie_NoLock, so the
				// new client starts with the current token.
				service.UpdateSessionCookie(SessionCookie);
				return true;
			}
			catch (Exception e)
			{
				Logger.Error($"Failed to connect service: '{endpointInfo.Endpoint.Address}' for project '{ProjectDetails.Name}'. {e}");
				return false;
			}
		}

		private bool TryGetPreferredEndpoint(IReadOnlyDictionary<ServiceType, Endpoint[]> endpointsByServiceType, Type interfaceType, out EndpointInfo preferredEndpointInfo, out Type preferredServiceClass)
		{
			preferredEndpointInfo = null;
			preferredServiceClass = null;
			try
			{
				// First throws for an interface missing from AllSupportedServiceTypes; the outer
				// catch turns that into false.
				var serviceClientDescriptor = AllSupportedServiceTypes.First(e => e.Key.Item1 == interfaceType);
				var serviceType             = serviceClientDescriptor.Key.Item2;
				if (endpointsByServiceType == null || !endpointsByServiceType.TryGetValue(serviceType, out var endpoints))
				{
					Logger.Warn($"Failed to connect service {serviceType} for project '{ProjectDetails.Name}'.");
					return false;
				}

				var supportedServiceTypes = serviceClientDescriptor.Value;
				var endpointInfos         = new List<EndpointInfo>();
				foreach (var endpoint in endpoints)
				{
					var serviceAddress = endpoint.Address.Url;
					try
					{
						// Each endpoint's API version comes from the shared cache or a version
						// request. An endpoint whose lookup throws is skipped, so the others can
						// still be chosen.
						endpointInfos.Add(EndpointInfoCache.GetOrCreateEndpointsInfo(endpoint, LoadServiceApiVersionAsync_NoLock));
					}
					catch (Exception e)
					{
						Logger.Warn($"Failed to get endpoint info '{serviceAddress}' for project '{ProjectDetails.Name}'. {e}");
					}
				}

				// Walks the supported list in its preference order and takes the first version any
				// endpoint reports. With no match, the default tuple has a null ClientType.
				// Example: endpoints report "v2.1" and "v2.0" for Compute and the list holds only
				// "v2.1", so "v2.1" is chosen. The first endpoint reporting it is then used.
				var preferredClient = supportedServiceTypes.FirstOrDefault(e => endpointInfos.Select(x => x.ApiVersion).Contains(e.ApiVersion));
				if (preferredClient.ClientType == null)
				{
					Logger.Warn($"Failed to connect service {serviceType} for project '{ProjectDetails.Name}': cannot find any supported API version");
					return false;
				}

				preferredEndpointInfo = endpointInfos.First(x => string.Equals(x.ApiVersion, preferredClient.ApiVersion));
				preferredServiceClass = preferredClient.ClientType;
				return true;
			}
			catch (Exception e)
			{
				Logger.Error(e, $"Unknown error while getting endpoint for service type {interfaceType}");
				return false;
			}
		}

		protected override void Disconnect_NoLock(bool isDisposed)
		{
			// Only disposal tears down and clears the service clients. A disconnect that is not a
			// dispose leaves them in _serviceClients.
			if (isDisposed)
			{
				foreach (var client in _serviceClients)
				{
					client.Value.Dispose();
				}

				_serviceClients.Clear();
			}

			base.Disconnect_NoLock(isDisposed);
		}

		private async Task<string> LoadServiceApiVersionAsync_NoLock(Uri address)
		{
			Logger.Trace($"Getting IP version for address '{address}'");
			var serviceVersion = await GetServiceVersionAsync(address).ConfigureAwait(false);
			// Prefers the version document's "self" link and otherwise falls back to the first
			// link.
			var ipvUrl         = serviceVersion?.ServiceLinks?.FirstOrDefault(e => e.RelationType == ServiceRelationType.Self) ?? serviceVersion?.ServiceLinks?.First();
			if (string.IsNullOrWhiteSpace(ipvUrl?.Address)) throw new OpenstackException($"Failed to endpoint API version from '{address}'.");
			var ipv = new UriBuilder(ipvUrl.Address);
			Logger.Trace($"Got ip version '{ipv.Path}' for address '{address}'");
			// The version is the link's path with slashes trimmed. For example, a path of "/v2.1/"
			// gives "v2.1", which is then compared against AllSupportedServiceTypes.
			return ipv.Path.Trim('/');
		}

		#region IProjectClient implementation

		/// <summary>
		/// Every forwarding method resolves its client at call time. A service that was never
		/// created, or was dropped by ReconnectServices, throws OpenstackConnectionException here
		/// instead of returning a faulted task.
		/// </summary>
		public Task<IEnumerable<VmDetails>> GetVmsAsync(IDictionary<string, string> parameters = null)
		{
			return GetComputeService().GetVmsAsync(parameters);
		}

		public Task<VmDetails> GetVmAsync(string vmUuid, IDictionary<string, string> parameters = null)
		{
			return GetComputeService().GetVmAsync(vmUuid, parameters);
		}

		public Task<Port> GetPortAsync(string portUuid, IDictionary<string, string> parameters = null)
		{
			return GetNeutronService().GetPortAsync(portUuid, parameters);
		}

		public Task<Port> CreatePortAsync(Port port, IDictionary<string, string> parameters = null)
		{
			return GetNeutronService().CreatePortAsync(port, parameters);
		}

		public Task<Port> UpdatePortAsync(string portUuid, Port port, IDictionary<string, string> parameters = null)
		{
			return GetNeutronService().UpdatePortAsync(portUuid, port, parameters);
		}

		public Task DeletePortAsync(string portUuid, IDictionary<string, string> parameters = null)
		{
			return GetNeutronService().DeletePortAsync(portUuid, parameters);
		}

		/// <summary>
		/// Port interfaces attached to a VM go through Compute, while standalone ports above go
		/// through Neutron.
		/// </summary>
		public Task<IEnumerable<PortInterface>> GetPortInterfacesAsync(string vmUuid, IDictionary<string, string> parameters = null)
		{
			return GetComputeService().GetPortInterfacesAsync(vmUuid, parameters);
		}

		public Task<PortInterface> CreatePortInterfaceAsync(string vmUuid, PortInterface portInterface)
		{
			return GetComputeService().CreatePortInterfaceAsync(vmUuid, portInterface);
		}

		public Task DeletePortInterfaceAsync(string vmUuid, string portId)
		{
			return GetComputeService().DeletePortInterfaceAsync(vmUuid, portId);
		}

		public Task<IEnumerable<Network>> GetNetworksAsync(IDictionary<string, string> parameters = null)
		{
			return GetNeutronService().GetNetworksAsync(parameters);
		}

		public Task<IEnumerable<FlavorDetails>> GetFlavorsAsync(IDictionary<string, string> parameters = null)
		{
			return GetComputeService().GetFlavorsAsync(parameters);
		}

		public Task<Image> CreateImage(string name)
		{
			return GetGlanceService().CreateImage(name);
		}

		/// <summary>
		/// The progress factory and the cancellation token are passed to the Glance client
		/// unchanged.
		/// </summary>
		public Task UploadImage(Func<Action<int>> getProgressChangedAction, CancellationToken cancellationToken, string imageUuid, string imagePath)
		{
			return GetGlanceService().UploadImage(getProgressChangedAction, cancellationToken, imageUuid, imagePath);
		}

		public Task<IEnumerable<Image>> GetImageList(IDictionary<string, string> parameters = null)
		{
			return GetGlanceService().GetImageList(parameters);
		}

		public Task<Image> GetImage(string imageId, IDictionary<string, string> parameters = null)
		{
			return GetGlanceService().GetImage(imageId, parameters);
		}

		public Task DeleteImage(string imageId)
		{
			return GetGlanceService().DeleteImage(imageId);
		}

		public Task<VmDetails> CreateVirtualMachineAsync(VmDetails vm)
		{
			return GetComputeService().CreateVirtualMachineAsync(vm);
		}

		public Task DeleteVirtualMachineAsync(string vmId)
		{
			return GetComputeService().DeleteVirtualMachineAsync(vmId);
		}

		public Task PerformVirtualMachineActionAsync(string vmId, VirtualMachineRequestType requestType)
		{
			return GetComputeService().PerformVirtualMachineActionAsync(vmId, requestType);
		}

		public Task<IEnumerable<VolumeTypeDetails>> GetVolumeTypesAsync(IDictionary<string, string> parameters = null)
		{
			return GetCinderService().GetVolumeTypesAsync(parameters);
		}

		public Task<VolumeDetails> CreateVolumeAsync(VolumeDetails volumeDetails, IDictionary<string, string> parameters = null)
		{
			return GetCinderService().CreateVolumeAsync(volumeDetails,parameters);
		}

		public Task<VolumeDetails> GetVolumeAsync(string volumeId, IDictionary<string, string> parameters = null)
		{
			return GetCinderService().GetVolumeAsync(volumeId, parameters);
		}

		public Task DeleteVolumeAsync(string volumeId, IDictionary<string, string> parameters = null)
		{
			return GetCinderService().DeleteVolumeAsync(volumeId, parameters);
		}

		/// <summary>
		/// Limits are read from the Compute service, not from Cinder.
		/// </summary>
		public Task<LimitsDetails> GetLimitsAsync(IDictionary<string, string> parameters = null)
		{
			return GetComputeService().GetLimitsAsync(parameters);
		}

		public Task<IEnumerable<SecurityGroupDetails>> GetSecurityGroupsAsync(IDictionary<string, string> parameters = null)
		{
			// Security groups come from Neutron, while server groups below come from Compute.
			return GetNeutronService().GetSecurityGroupsAsync(parameters);
		}

		public Task<IEnumerable<ServerGroupDetails>> GetServerGroupsAsync(IDictionary<string, string> parameters = null)
		{
			return GetComputeService().GetServerGroupsAsync(parameters);
		}

		public Task<IEnumerable<AvailabilityZoneDetails>> GetAvailabilityZonesAsync(IDictionary<string, string> parameters = null)
		{
			return GetComputeService().GetAvailabilityZonesAsync(parameters);
		}

		/// <summary>
		/// Like the other Compute calls, this needs a Compute client to exist, which requires
		/// ServiceType.Compute in the services to connect.
		/// </summary>
		public Task<IEnumerable<HypervisorDetails>> GetHypervisorsAsync(IDictionary<string, string> parameters = null)
		{
			return GetComputeService().GetHypervisorsAsync(parameters);
		}

		#endregion
	}
}
