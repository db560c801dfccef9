/*
 * Manages Keystone tokens and connection status for a service client. A token is created by
 * POSTing credentials to auth/tokens: the token ID comes from the X-Subject-Token header and the
 * details from the body. A token is looked up with GET on the same path and revoked with DELETE
 * during disconnect. Connection status is an immutable snapshot that is replaced as a whole;
 * SetConnectionState_NoLock takes no lock, and UpdateConnectionStateOnSendError calls it inside
 * lock (Lock). GetServiceVersionAsync reads a service's root document and picks one advertised
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Dto;
using OpenstackClient.Exceptions;
using OpenstackClient.Extensions;
using OpenstackClient.Interfaces;
using OpenstackClient.Interfaces.Exceptions;
using OpenstackClient.Interfaces.Extensions;
using OpenstackClient.Model;

namespace OpenstackClient.Client
{
	public class KeystoneServiceClientBase : ServiceClientBase
	{
		private static readonly string SubjectTokenName = "X-Subject-Token";
		private static readonly string AuthTokenApiPath = "auth/tokens";

		protected SessionToken SessionToken { get; set; }

		protected IEnumerable<ServiceType> ServicesToConnect { get; }

		protected ConnectionStatusInfo ConnectionStatus => _connectionStatus;

		/// <summary>
		/// Starts as Disconnected with reason None and an empty message.
		/// </summary>
		private ConnectionStatusInfo _connectionStatus =
			new ConnectionStatusInfo(ConnectionState.Disconnected, ConnectionStateReason.None, string.Empty);

		public KeystoneServiceClientBase(Uri address, string apiVersion, string regionId,
			IEnumerable<ServiceType> servicesToConnect, IOpenstackSettingsProvider settingsProvider,
			IHttpExtensionsFactory httpExtensionsFactory, IComponentLogger logger) : base(address, apiVersion, regionId,
			settingsProvider, httpExtensionsFactory, logger)
		{
			ServicesToConnect = servicesToConnect;
		}

		protected async Task<SessionToken> CreateConnectionTokenAsync(AuthDto auth)
		{
			Logger.Trace($"Creating connection Token for address '{Address}'.");
			try
			{
				using (var httpClient = CreateHttpClient(Enumerable.Empty<MessageProcessingHandler>()))
				{
					var response = await PostAsync(httpClient, AuthTokenApiPath, auth)
						.ConfigureAwait(false);
					// GetValues throws if the header is absent; when it repeats, only the first
					// value is used.
					var authorizationToken = response.Headers.GetValues(SubjectTokenName).First();
					var tokenDto = await response.Content.ReadAsAsync<TokenDto>(_serializer).ConfigureAwait(false);
					tokenDto.AuthToken = authorizationToken;

					return tokenDto.ToModel();
				}
			}
			catch (OpenstackNotFoundException e) // keystone return 404 on unsupported api version
			{
				Logger.Error($"Cannot connect to Keystone service {Address}/{ApiVersion}. Exception: {e}");
				throw new OpenstackUnsupportedKeystoneApiVersionException(e);
			}
		}

		protected void SetConnectionState_NoLock(ConnectionState state, ConnectionStateReason reason, string message,
			Exception err = null)
		{
			var currentState = _connectionStatus;
			// Disposed is terminal: once that reason is recorded, no later call changes the
			// status.
			if (currentState.ConnectionStateReason == ConnectionStateReason.Disposed)
				return;

			// A new snapshot is built and logged only when some field differs; LastError is
			// compared by reference.
			if (currentState.ConnectionState != state ||
			    currentState.ConnectionStateReason != reason ||
			    currentState.Message != message || currentState.LastError != err)
			{
				Logger.Trace($"ConnectionState changed: state: '{state}', reason: '{reason}', message: '{message}'");
				_connectionStatus = new ConnectionStatusInfo(state, reason, message, err);
			}
		}

		protected async Task<SessionToken> GetTokenAsync(string authCookie, string subjectCookie)
		{
			Logger.Trace($"Query token for address '{Address}'.");
			using (var httpClient = CreateHttpClient(Enumerable.Empty<MessageProcessingHandler>()))
			{
				// The caller's token authorizes the request, and subjectCookie names the token
				// whose details are returned.
				httpClient.DefaultRequestHeaders.Add(AuthTokenName, authCookie);
				httpClient.DefaultRequestHeaders.Add(SubjectTokenName, subjectCookie);

				var token = await GetAsync<TokenDto>(httpClient, AuthTokenApiPath).ConfigureAwait(false);

				return token.ToModel();
			}
		}

		protected Task DeleteTokenAsync_NoLock()
		{
			// The cookie is captured before the local cookie and token are cleared, so local state
			// is reset first and the remote revoke still gets the old value.
			var sessionCookieForDelete = SessionCookie;

			UpdateSessionCookie_NoLock(string.Empty);
			SessionToken = null;

			return DeleteTokenAsync_NoLock(sessionCookieForDelete);
		}

		protected async Task DeleteTokenAsync_NoLock(string sessionCookie)
		{
			// Without a cookie there is nothing to revoke, so no request is made.
			if (string.IsNullOrWhiteSpace(sessionCookie))
				return;

			Logger.Trace($"Deleting Token for address '{Address}'.");
			try
			{
				using (var httpClient = CreateHttpClient(Enumerable.Empty<MessageProcessingHandler>()))
				{
					httpClient.DefaultRequestHeaders.Add(AuthTokenName, sessionCookie);
					// The same token is both the authorizer and the subject, so it revokes itself.
					httpClient.DefaultRequestHeaders.Add(SubjectTokenName, sessionCookie);
					// The one-second timeout keeps disconnect short; a timeout or any other
					// failure is only logged at Info level.
					httpClient.Timeout = TimeSpan.FromSeconds(1);
					await DeleteAsync(httpClient, AuthTokenApiPath).ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				Logger.Info(e, "Failed to delete auth token");
			}
		}

		protected override void Disconnect_NoLock(bool isDisposed)
		{
			Invoke_NoThrow(() =>
			{
				// Disconnect is synchronous, so the async revoke is waited on by blocking, and the
				// state is set before the base disconnect runs.
				DeleteTokenAsync_NoLock().GetAwaiter().GetResult();
				SetConnectionState_NoLock(ConnectionState.Disconnected,
					isDisposed ? ConnectionStateReason.Disposed : ConnectionStateReason.Disconnected,
					string.Empty);
			}, nameof(DeleteTokenAsync_NoLock));

			base.Disconnect_NoLock(isDisposed);
		}

		protected async Task<T> InvokeAndProcessError<T>(Func<Task<T>> action)
		{
			try
			{
				return await action().ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Logger.Error($"Request failed in client with error: {e}");
				UpdateConnectionStateOnSendError(e);
				// A bare throw rethrows the original exception with its stack intact, after the
				// state has been updated.
				throw;
			}
		}

		protected void UpdateConnectionStateOnSendError(Exception e)
		{
			lock (Lock)
			{
				var currentState = ConnectionStatus;
				var newReason = e.ToConnectionStateReason();

				// A repeated reason is ignored, so consecutive failures of the same kind are
				// logged and stored only once.
				if (currentState.ConnectionStateReason == ConnectionStateReason.Disposed ||
				    newReason == currentState.ConnectionStateReason)
				{
					return;
				}

				Logger.Warn($@"{nameof(UpdateConnectionStateOnSendError)}: Current state: [{currentState}], new reason: {newReason}. {e}");

				// Only Disconnected, Disposed and Unauthorized force the Disconnected state; any
				// other reason keeps the current state but records the new reason, message and
				// exception.
				var newConnectionState = currentState.ConnectionState;
				if (newReason == ConnectionStateReason.Disconnected ||
				    newReason == ConnectionStateReason.Disposed ||
				    newReason == ConnectionStateReason.Unauthorized)
				{
					newConnectionState = ConnectionState.Disconnected;
				}

				SetConnectionState_NoLock(newConnectionState, newReason, e.Message, e);
			}
		}

		protected async Task<ServiceVersion> GetServiceVersionAsync(Uri address)
		{
			// A null base path leaves the base address unchanged, and the path "/" resolves to the
			// host root whatever path the address carries.
			using (var httpClient = CreateHttpClient(address, null, Enumerable.Empty<MessageProcessingHandler>()))
			{
				var serviceVersionsDto = await GetAsync<ServiceVersionsDto>(httpClient, "/").ConfigureAwait(false);
				// The root document either has one "version" object or a "versions" list; the
				// single form is turned into a one-element array.
				var allVersions = serviceVersionsDto.Version != null
					? new[] {serviceVersionsDto.Version.ToModel()}
					: serviceVersionsDto.Versions?.Select(e => e.ToModel()).ToArray();

				// Preference runs Current, then Stable, Experimental and Supported, then the first
				// entry; for example [Supported, Stable] yields Stable. More than one Current
				// entry makes SingleOrDefault throw, and an empty list makes First throw.
				var serviceVersion =
					allVersions?.Where(e => e.Status == VersionStatusType.Current).SingleOrDefault() ??
					allVersions?.Where(e => e.Status == VersionStatusType.Stable).FirstOrDefault() ??
					allVersions?.Where(e => e.Status == VersionStatusType.Experimental).FirstOrDefault() ??
					allVersions?.Where(e => e.Status == VersionStatusType.Supported).FirstOrDefault() ??
					allVersions?.First();

				return serviceVersion;
			}
		}
	}
}
