/*
 * Connects to a Xen pool through XenAPI, lists its hosts and virtual machines as inventory, and
 * reports inventory changes. Connect stores the address, logs in (retrying once against the
 * primary when the given host answers as a secondary) and maps each failure to a ConnectionError.
 * GetInventoryObjects and GetUpdates need a prior successful Connect, because both use the shared
 * _session and _serviceAddress. Disconnect, which Dispose also calls, clears that state so Connect
 * can run again.
 */
namespace Daldario.Virtualization.Xen;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using Common;
using global::Common.Extensions;
using Interfaces;
using Models.Inventory;
using Models;
using Viis.Hypervisors.Core.Extensions;
using Viis.Infrastructures.Model;
using Viis.Infrastructures.Model.Extensions;
using VIIS.Logging;
using XenAPI;

/// <summary>
/// Xen service facade.
/// </summary>
public sealed class XenServiceFacade : IVirtualizationServiceFacade
{
	/// <summary>
	/// Used whenever an address has no explicit port, both for the given address and for the
	/// primary address taken from a secondary's reply.
	/// </summary>
	private static ServicePort DefaultPort => ServicePort.HttpsPort;

	private readonly InfrastructureType _infrastructureType;
	private readonly InventoryUpdatesHandler _inventoryUpdatesHandler;
	private readonly IComponentLogger _logger;
	private readonly string _name;
	/// <summary>
	/// Set only after ConnectImpl returns without throwing, and cleared by Disconnect;
	/// ThrowIfNotConnected reads it.
	/// </summary>
	private bool _isConnected;
	/// <summary>
	/// ConnectImpl may replace this with a session to the pool primary, so after Connect it may
	/// point at a different host than _serviceAddress.
	/// </summary>
	private Session? _session;
	private ServiceAddress? _serviceAddress;
	private string? _version;
	private string? _edition;

	/// <summary>
	/// Initializes a new instance of the <see cref="XenServiceFacade"/> class.
	/// </summary>
	/// <param name="infrastructureType">Infrastructure type.</param>
	/// <param name="parentLogger">Parent logger.</param>
	public XenServiceFacade(
		InfrastructureType infrastructureType,
		IComponentLogger parentLogger)
	{
		this._logger = parentLogger.CreateChildLogger(this.GetType());
		this._infrastructureType = infrastructureType;
		this._inventoryUpdatesHandler = new InventoryUpdatesHandler();

		// Throws ArgumentException for any infrastructure type other than Xen and NumaVServer, so
		// such a facade is never constructed.
		this._name = XenInfrastructureTypeToInfrastructureName(this._infrastructureType);
	}

	/// <inheritdoc />
	public VirtualizationServiceInfo ServiceInfo => new ()
	{
		Name = this._name,
		Version = this._version,
		OsEdition = this._edition,
	};

	/// <inheritdoc />
	public void Connect(ServiceAddress address, string username, string password)
	{
		try
		{
			// Stored before logging in because Trace and Warn format _serviceAddress, and
			// ConnectImpl traces before login succeeds.
			this._serviceAddress = address;
			// Cleared so that a failed attempt does not leave an earlier session in place.
			this._session = null;
			this.ConnectImpl(address, username, password);
			this._isConnected = true;
			this._session.TryGetXenVersionAndEdition(this._logger, out this._version, out this._edition);
		}
		catch (Failure ex)
		{
			this.HandleFailure(ex);
		}
		catch (WebException ex)
		{
			this.HandleWebException(ex);
		}
		catch (XenConnectionToPrimaryServerException)
		{
			// Must come before the general catch, which would otherwise wrap the primary-server
			// exception into a plain ServerError and lose PrimaryServerAddress.
			throw;
		}
		catch (Exception ex)
		{
			throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, ex);
		}
	}

	/// <inheritdoc />
	public void Disconnect()
	{
		try
		{
			// Logout errors are only logged and never propagate; the finally block resets all
			// state whether or not logout succeeded.
			this._session?.logout();
		}
		catch (Exception ex)
		{
			this.Warn(ex, "Failed to disconnect from XEN infrastructure.");
		}
		finally
		{
			this._session = null;
			this._serviceAddress = null;
			this._isConnected = false;
		}
	}

	/// <inheritdoc />
	public IReadOnlyCollection<InventoryObject> GetInventoryObjects()
	{
		this.ThrowIfNotConnected();

		// ToArray runs the lazy iterator here, so every remote call happens inside this method and
		// the caller gets a fixed snapshot.
		return this.GetInventoryObjectsImpl().ToArray();
	}

	/// <inheritdoc />
	public IReadOnlyCollection<Update> GetUpdates()
	{
		this.ThrowIfNotConnected();

		var inventory = this.GetInventoryObjects();

		// The first call uses the current inventory as the handler's baseline; later calls pass
		// fresh inventory to the same handler for comparison.
		if (!this._inventoryUpdatesHandler.IsInitialized)
		{
			this._inventoryUpdatesHandler.Initialize(inventory);

			this.Trace("InventoryUpdatesHandler initialized");
		}

		return this._inventoryUpdatesHandler.GetUpdates(inventory);
	}

	/// <inheritdoc />
	public void Dispose()
	{
		this.Disconnect();
	}

	private void ConnectImpl(ServiceAddress address, string username, string password)
	{
		var explicitAddress = address.EnsureIsExplicit(DefaultPort);
		this._session = CreateXenSession(explicitAddress);

		this.Trace($"Connecting to {explicitAddress} as user {username}");

		try
		{
			// Failures here that are not a secondary-host redirect are rethrown unchanged, so
			// Connect maps them through HandleFailure.
			this._session.login_with_password(username, password, API_Version.API_1_3);

			this.Trace($"Connection to {explicitAddress} was successfully established");
		}
		catch (Failure failureException)
		{
			// The redirect is followed only once; the primary's own login failure ends the
			// attempt.
			if (IsHostIsSecondaryFailure(failureException))
			{
				this.Trace($"Specified address {explicitAddress} is the one of secondary servers in pool");

				// The second element of the error description is read as the primary's address,
				// and DefaultPort is applied rather than the original port.
				var primaryExplicitServiceAddress = ServiceAddress
					.Create(failureException.ErrorDescription[1])
					.EnsureIsExplicit(DefaultPort);

				this._session = CreateXenSession(primaryExplicitServiceAddress);
				try
				{
					this.Trace($"Connecting to primary host {primaryExplicitServiceAddress} as user {username}");
					this._session.login_with_password(username, password, API_Version.API_1_3);
				}
				catch (Exception ex)
				{
					// Any failure against the primary is reported as ServerError, so bad
					// credentials on the primary are not reported as AccessDenied.
					throw new XenConnectionToPrimaryServerException(
						primaryExplicitServiceAddress.AsString,
						ConnectionError.ServerError,
						ex);
				}

				this.Trace($"Connected to primary host: '{primaryExplicitServiceAddress}'");
			}
			else
			{
				throw;
			}
		}
	}

	private IEnumerable<InventoryObject> GetInventoryObjectsImpl()
	{
		// Yields a fixed hierarchy: root, then one cluster folder, then each host under the
		// cluster and each VM under its host's uuid.
		var root = new InventoryObject
		{
			Id = "__xen_root",
			Type = InventoryObjectType.Root,
			Properties =
			{
				[PropertyKey.Address] = this._serviceAddress!.ToString(),
			},
		};
		yield return root;

		var cluster = new InventoryObject
		{
			Id = "__xen_cluster",
			Type = InventoryObjectType.Folder,
			ParentId = root.Id,
			Properties = new Dictionary<PropertyKey, string>
			{
				[PropertyKey.Name] = this._serviceAddress!.ToString(),
			},
		};
		yield return cluster;
		// ToArray fetches every host record before the first host is yielded; a failed record
		// fetch is routed to TryToLogGetHostException.
		IEnumerable<Host> hosts = Host.get_all(this._session)
			.SelectNoThrow(this.GetHost, this.TryToLogGetHostException)
			.ToArray();
		foreach (var host in hosts)
		{
			var node = new InventoryObject
			{
				Id = host.uuid,
				Type = InventoryObjectType.Host,
				ParentId = cluster.Id,
				Properties =
				{
					[PropertyKey.Address] = host.address,
					[PropertyKey.NumberOfProcessors] = GetTotalSocketCount(host).ToString(),
					[PropertyKey.NumberOfCores] = GetTotalCoreCount(host).ToString(),
				},
			};
			yield return node;

			foreach (var vmReference in host.resident_VMs)
			{
				XenAPI.VM? vm = null;
				try
				{
					// Each VM record is fetched separately; a failed fetch is logged and that VM
					// is skipped below.
					vm = XenAPI.VM.get_record(this._session, vmReference);
				}
				catch (Exception ex)
				{
					this._logger.Warn(ex, $"Failed to get VM: '{vmReference}'");
				}

				// Templates, snapshots and the control domain are excluded, so only user VMs
				// appear in the inventory.
				if (vm is null || vm.is_a_template || vm.is_a_snapshot || vm.is_control_domain)
				{
					continue;
				}

				var machine = new InventoryObject
				{
					Id = vm.uuid,
					Type = InventoryObjectType.VirtualMachine,
					ParentId = host.uuid,
					Properties =
					{
						[PropertyKey.Uuid] = vm.uuid,
						[PropertyKey.Name] = vm.name_label,
					},
				};
				yield return machine;
			}
		}
	}

	private static bool IsHostIsSecondaryFailure(Failure failureException)
		=> string.Equals(failureException.ErrorDescription.FirstOrDefault(), "HOST_IS_SLAVE", StringComparison.OrdinalIgnoreCase);

	private static uint GetTotalCoreCount(Host host)
	{
		// NR_NODES == topology.n (group of cores with shared memory controller)
		// Threads_per_core == topology.c == n (n == 1 if not configured)
		// Cores_per_socket = n / c
		if ((host.cpu_configuration.TryGetValue("nr_nodes", out var nrNodes) &&
			uint.TryParse(nrNodes, NumberStyles.Integer, CultureInfo.InvariantCulture, out var nrNodesRes)) &&
			(host.cpu_configuration.TryGetValue("threads_per_core", out var threadsPerCore) &&
			uint.TryParse(threadsPerCore, NumberStyles.Integer, CultureInfo.InvariantCulture, out var threadsPerCoreRes)) &&
			(threadsPerCoreRes > 0))
		{
			return nrNodesRes / threadsPerCoreRes;
		}

		// Obtaining using totoal CPU count
		if ((host.cpu_info.TryGetValue("cpu_count", out var cpuCount) &&
			uint.TryParse(cpuCount, NumberStyles.Integer, CultureInfo.InvariantCulture, out var cpuCountRes)))
		{
			// Example: cpu_count "16" yields 16; if that is also missing or unparsable, the result
			// is 1.
			return cpuCountRes;
		}

		// default value
		return 1;
	}

	private static uint GetTotalSocketCount(Host host)
	{
		// A missing or non-numeric socket_count gives 1, so the reported processor count is never
		// zero from a failed parse.
		if ((host.cpu_info.TryGetValue("socket_count", out var socketCount) &&
			uint.TryParse(socketCount, NumberStyles.Integer, CultureInfo.InvariantCulture, out var socketCountRes)))
		{
			return socketCountRes;
		}

		// default value
		return 1;
	}

	private void HandleFailure(Failure ex)
	{
		// list describing XENAPI asynchronous failures and their values can be found here:
		// http://docs.vmd.citrix.com/XenServer/6.5.0/1.0/en_gb/api/?cat=session
		var errorType = ex.ErrorDescription.FirstOrDefault();

		// Only this error code maps to AccessDenied; every other code, and an empty
		// description, becomes ServerError.
		if (errorType == "SESSION_AUTHENTICATION_FAILED")
		{
			throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, ex);
		}

		this.Trace($"Unhandled Xen.Failure: {errorType}");

		throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, ex);
	}

	private void HandleWebException(WebException ex)
	{
		// A TLS authentication failure nested two levels deep becomes InvalidCertificate; a
		// connect failure becomes NetworkError; every other status becomes ServerError.
		if (ex.InnerException is HttpRequestException &&
			ex.InnerException.InnerException is AuthenticationException)
		{
			throw new VirtualizationServiceFacadeException(ConnectionError.InvalidCertificate, ex);
		}
		else if (ex.Status == WebExceptionStatus.ConnectFailure)
		{
			throw new VirtualizationServiceFacadeException(ConnectionError.NetworkError, ex);
		}

		this.Trace($"Unhandled WebException: {ex.Status}");
		throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, ex);
	}

	private void Trace(string message)
	{
		// Dereferences _serviceAddress, so it relies on Connect having stored an address first.
		VirtualizationServiceFacadeLogger.Trace(
			this._logger,
			"Xen",
			this._serviceAddress!.ToString(),
			message);
	}

	private void Warn(Exception exception, string message)
	{
		VirtualizationServiceFacadeLogger.Warn(
			this._logger,
			"Xen",
			this._serviceAddress!.ToString(),
			message,
			exception);
	}

	private void ThrowIfNotConnected()
	{
		if (!this._isConnected)
		{
			// Thrown as a plain Exception, not a VirtualizationServiceFacadeException, so it
			// carries no ConnectionError.
			throw new Exception($"{nameof(XenServiceFacade)} is not connected");
		}
	}

	/// <summary>
	/// Create Xen session.
	/// </summary>
	/// <param name="address">Infrastructure address.</param>
	public static Session CreateXenSession(ExplicitServiceAddress address)
	{
		// Only builds the session; no connection or login happens until login_with_password is
		// called. Certificate checks go through the shared CertificateHelper callback.
		var session = new Session(address.HostAddress.AsString, address.Port.AsInt)
		{
			RemoteCertificateValidationCallback = CertificateHelper.HttpClientHandlerFactory.ValidateCallback,
		};
		return session;
	}

	private static string XenInfrastructureTypeToInfrastructureName(InfrastructureType infrastructureType)
	{
		switch (infrastructureType)
		{
			case InfrastructureType.Xen:
				return "Citrix hypervisor";
			case InfrastructureType.NumaVServer:
				return "Numa vServer";
			default:
				throw new ArgumentException($"{nameof(XenInfrastructureTypeToInfrastructureName)}: {infrastructureType} is not Xen platform based");
		}
	}

	/// <summary>
	/// Passed as the selector to SelectNoThrow in GetInventoryObjectsImpl, with
	/// TryToLogGetHostException as its error handler.
	/// </summary>
	private Host GetHost(XenRef<Host> x)
		=> Host.get_record(this._session, x);

	private void TryToLogGetHostException(XenRef<Host> reference, Exception ex)
		=> this._logger.Warn(ex, $"Failed to get host: '{reference.opaque_ref}'");
}
