using System;
using System.Threading.Tasks;
using Common;
using Common.ErrorHandling;
using Configuration;
using Daldario.Ksc.Management.Client;
using Daldario.Ksc.Management.Client.Exceptions;
using Daldario.Ksc.Management.Interfaces;
using Daldario.Ksc.Management.Interfaces.Exceptions;
using Daldario.Ksc.Management.Model;
using Daldario.Ksc.Management.Model.ConnectionStatus;
using Daldario.Ksc.Management.Model.HstAccessControl;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Ksc.Management.Model.User;
using Daldario.Ksc.Management.Model.VServer;
using Daldario.VIIS.Logging;
using Nito.AsyncEx;

namespace Daldario.Ksc.Management.Core
{
	/// <summary>
	/// Holds at most one session to the ksc server. The writer lock guards replacing or dropping
	/// the session, and the reader lock guards every call made through it, so a session is never
	/// disposed while an operation on it is still running.
	/// </summary>
	public class KscManager : IKscManager, IInitializableService
	{
		/// <summary>
		/// Every session is created through this delegate, both when loading from storage and in
		/// SetKsc, so replacing it changes how all sessions are built.
		/// </summary>
		internal static Func<KscConfig, IConfigDataProvider, IComponentLogger, IKscSession> SessionFactory =
			(config, configDataProvider, logger) => new KscSession(config, configDataProvider, logger);

		private readonly IKscStorage _kscStorage;
		private readonly IComponentLogger _logger;
		private IKscSession _kscSession;
		private readonly IConfigDataProvider _configDataProvider;
		public bool IsInitialized { get; private set; }
		private readonly AsyncReaderWriterLock _lock = new AsyncReaderWriterLock();

		public KscManager(IKscStorage storage, IConfigDataProvider configDataProvider, IComponentLogger parentLogger)
		{
			Invariant.IsNotNull(storage, nameof(storage));
			Invariant.IsNotNull(configDataProvider, nameof(configDataProvider));
			Invariant.IsNotNull(parentLogger, nameof(parentLogger));

			_kscStorage = storage;
			_configDataProvider = configDataProvider;
			_logger = parentLogger.CreateChildLogger(GetType());
			_logger.Trace("KscManager: created");
		}

		public void Initialize()
		{
			using (_lock.WriterLock())
			{
				// Calling Initialize again is harmless: the stored config is loaded only once.
				if (IsInitialized)
					return;
				// A failure to load is logged and swallowed, so the manager still becomes
				// initialized, but unconfigured; later calls then get
				// KscServiceNotConfiguredException.
				LoadKscFromStorage_NoThrow();
				IsInitialized = true;
			}

			_logger.Trace("KscManager: started");
		}

		public void Stop()
		{
			using (_lock.WriterLock())
			{
				// Disposes the current session when the block ends. A null session is allowed, so
				// stopping an unconfigured manager works.
				using (_kscSession)
				{
					_kscSession = null;
					IsInitialized = false;
				}
			}
			_logger.Trace("KscManager: stopped");
		}

		/// <summary>
		/// Gets configuration of connection to ksc.
		/// </summary>
		/// <returns>The connection configuration.</returns>
		public KscConfig GetKscConfig()
		{
			using (_lock.ReaderLock())
			{
				ThrowIfNotValidState_NoLock();
				// Returns null when no ksc is configured.
				return _kscSession?.KscConfig;
			}
		}

		public ConnectionStatusInfo GetConnectionStatus()
		{
			using (_lock.ReaderLock())
			{
				ThrowIfNotValidState_NoLock();
				return _kscSession?.ConnectionStatus;
			}
		}

		/// <summary>
		/// Sets new configuration of connection to ksc.
		/// </summary>
		/// <param name="config"> New connection configuration.</param>
		public void SetKsc(KscConfig config)
		{
			_logger.Trace($"KscManager: set new config: address: '{config.ConnectionSettings?.Address}'");
			// The new session is built before the writer lock is taken, so building it does not
			// block readers.
			var kscSession = SessionFactory(config, _configDataProvider, _logger);

			using (_lock.WriterLock())
			{
				ThrowIfNotValidState_NoLock();
				// The old session is disposed when this block ends, after the field already points
				// to the new session.
				using (_kscSession)
				{
					_kscSession = kscSession;
					// The config is saved while the old session is being replaced. If saving
					// throws, the new session stays in place and the old one is still disposed.
					_kscStorage.SaveKsc(config);
				}
			}
			_kscSession.RunUpdatesInBackground();
		}

		/// <summary>
		/// Deletes ksc connection from service.
		/// </summary>
		public void DeleteKsc()
		{
			_logger.Trace("KscManager: deleting ksc...");
			using (_lock.WriterLock())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				// Storage is cleared before the session is dropped. If DeleteKsc throws, the
				// session is kept and stays usable.
				_kscStorage.DeleteKsc();
				using (_kscSession)
				{
					_kscSession = null;
				}
			}
		}

		/// <summary>
		/// Tests the connection to ksc.
		/// </summary>
		/// <param name="config">Connection configuration</param>
		public void TestConnection(KscConfig config)
		{
			// All three settings must be valid strings before any network call is made.
			Invariant.IsNotNull(config, nameof(config));
			Invariant.IsNotNull(config.ConnectionSettings, nameof(config.ConnectionSettings));
			var address = config.ConnectionSettings.Address;
			Invariant.IsValidString(address, nameof(address));
			var username = config.ConnectionSettings.Username;
			Invariant.IsValidString(username, nameof(username));
			var password = config.ConnectionSettings.Password;
			Invariant.IsValidString(password, nameof(password));
			_logger.Trace($"KscManager: processing test connection: address: '{address}'");
			try
			{
				// A separate client is used, so the stored session and config are never changed by
				// a test.
				using (var kscClient = new KscClient(address, _logger))
				{
					try
					{
						kscClient.Connect(username, password, false, null).GetAwaiter().GetResult();
					}
					catch (KscUnauthorizedException)
					{
						// Possibly connection with not yet pinned certificate. Retry with accepting pinning new certificate.
						kscClient.Connect(username, password, true, null).GetAwaiter().GetResult();
					}
				}
			}
			catch (KscNotFoundException e)
			{
				// Client exceptions are mapped to service exceptions, keeping the original as the
				// inner exception. Any other exception passes through unchanged. An unauthorized
				// error from the retry ends up here too.
				throw new KscServiceNotFoundException(e);
			}
			catch (KscForbiddenException e)
			{
				throw new KscServiceForbiddenException(e);
			}
			catch (KscUnauthorizedException e)
			{
				throw new KscServiceUnauthorizedException(e);
			}
			catch (KscUntrustedException e)
			{
				throw new KscServiceUntrustedException(e);
			}
			catch (KscConnectionException e)
			{
				throw new KscServiceConnectionException(e);
			}
		}

		/// <summary>
		/// Adds new vServer to ksc
		/// </summary>
		/// <param name="name">Auto generated name if null.</param>
		/// <param name="groupId">Parent group.</param>
		/// <returns>Created virtual server</returns>
		public async Task<VirtualServer> AddVirtualServer(string name, KscGroupId groupId)
		{
			// Server operations take only the reader lock, so many can run at once. SetKsc,
			// DeleteKsc and Stop wait until these finish.
			using (await _lock.ReaderLockAsync())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				return await _kscSession.AddVirtualServer(name, groupId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Gets virtual servers from ksc.
		/// </summary>
		/// <param name="parentGroupId">Parent group to filter. If null returns all virtual servers.</param>
		/// <returns>Virtual servers list</returns>
		public async Task<VirtualServer[]> GetVirtualServers(KscGroupId parentGroupId)
		{
			using (_lock.ReaderLock())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				return await _kscSession.GetVirtualServers(parentGroupId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Deletes vServer from ksc
		/// </summary>
		/// <param name="vServerId">VirtualServerId</param>
		public async Task RemoveVirtualServer(VirtualServerId vServerId)
		{
			using (await _lock.ReaderLockAsync())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				// Removal returns an operation id. Waiting for it inside the lock means the call
				// returns only after the server has finished, and the session cannot be replaced
				// in between.
				var opid = await _kscSession.RemoveVirtualServer(vServerId).ConfigureAwait(false);
				await _kscSession.WaitFinalized(opid).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Adds new group to ksc
		/// </summary>
		/// <param name="name">Group name</param>
		/// <param name="parentId">Parent group id</param>
		/// <returns>Created group id</returns>
		public async Task<KscGroupId> AddGroup(string name, KscGroupId parentId = null)
		{
			using (await _lock.ReaderLockAsync())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				return await _kscSession.AddGroup(name, parentId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Gets group id (if name is not null)
		/// or parent group id (if name is null)
		/// </summary>
		/// <param name="name">Group name</param>
		/// <param name="parentId">Parent group id</param>
		/// <returns>Group id</returns>
		public async Task<KscGroupId> GetGroupId(string name, KscGroupId parentId = null)
		{
			using (await _lock.ReaderLockAsync())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				return await _kscSession.GetGroupId(name, parentId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Gets group info from ksc
		/// </summary>
		/// <param name="groupId">Group id</param>
		/// <returns>Group info</returns>
		public async Task<KscGroup> GetGroupInfoEx(KscGroupId groupId)
		{
			using (await _lock.ReaderLockAsync())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				return await _kscSession.GetGroupInfoEx(groupId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Deletes group from ksc
		/// </summary>
		public async Task RemoveGroup(KscGroupId groupId, Management.Model.RemoveGroupOptions option = Management.Model.RemoveGroupOptions.RemoveGroup)
		{
			using (await _lock.ReaderLockAsync())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				// The group is removed the same way as a virtual server: the method waits until
				// the operation is finalized.
				var opid = await _kscSession.RemoveGroup(groupId, option).ConfigureAwait(false);
				await _kscSession.WaitFinalized(opid).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Creates user in ksc
		/// </summary>
		/// <param name="userInfo">User configuration</param>
		/// <param name="vKscName">Ksc actor name.</param>
		public async Task<UserId> CreateUser(CreateUserInfo userInfo, string vKscName = null)
		{
			using (await _lock.ReaderLockAsync())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				return await _kscSession.CreateUser(userInfo, vKscName).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Deletes user from ksc
		/// </summary>
		public async Task DeleteUser(UserId userId)
		{
			using (await _lock.ReaderLockAsync())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				await _kscSession.DeleteUser(userId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Gets all ksc users or specified
		/// </summary>
		/// <param name="userId">User id to filter</param>
		/// <param name="vServerId">VServer id to filter</param>
		public async Task<User[]> GetUsers(UserId userId, VirtualServerId vServerId)
		{
			using (await _lock.ReaderLockAsync())
			{
				ThrowIfNotValidState_NoLock();
				ThrowIfNotConfigured_NoLock();
				return await _kscSession.GetUsers(userId, vServerId).ConfigureAwait(false);
			}
		}

		 /// <summary>
		 /// Gets ACL of the virtual server.
		 /// </summary>
		 /// <param name="vServerId">Virtual server identifier.</param>
		 /// <returns>ACL.</returns>
		 public async Task<AclParameters> GetVServerAcl(VirtualServerId vServerId)
		 {
			 using (await _lock.ReaderLockAsync())
			 {
				 ThrowIfNotValidState_NoLock();
				 ThrowIfNotConfigured_NoLock();
				 return await _kscSession.GetVServerAcl(vServerId);
			 }
		 }

		 /// <summary>
		 /// Sets ACL of the virtual server.
		 /// </summary>
		 /// <param name="vServerId">Virtual server identifier.</param>
		 /// <param name="aclParameters">ACL parameters.</param>
		 /// <param name="checkCurrentUserAce">Is add current user ACE to specified ACL's ACEs</param>
		 public async Task SetVServerAcl(VirtualServerId vServerId, AclParameters aclParameters, bool checkCurrentUserAce = true)
		 {
			 using (await _lock.ReaderLockAsync())
			 {
				 ThrowIfNotValidState_NoLock();
				 ThrowIfNotConfigured_NoLock();
				 await _kscSession.SetVServerAcl(vServerId, aclParameters, checkCurrentUserAce);
			 }
		 }


		/// <summary>
		/// Leaves _kscSession null when storage holds no config or loading throws.
		/// </summary>
		private void LoadKscFromStorage_NoThrow()
		{
			try
			{
				var config = _kscStorage.GetKscConfig();
				if (config != null)
				{
					_kscSession = SessionFactory(config, _configDataProvider, _logger);
					_kscSession.RunUpdatesInBackground();
				}
			}
			catch (Exception e)
			{
				_logger.Error(e, "KscManager: Load ksc form storage failed");
			}
		}

		/// <summary>
		/// Callers must already hold the lock. This check comes before the configuration check, so
		/// an uninitialized manager always reports an invalid state, never "not configured".
		/// </summary>
		private void ThrowIfNotValidState_NoLock()
		{
			if (!IsInitialized)
				throw new Exception("Invalid ksc manager state.");
		}

		/// <summary>
		/// Called only after the state check, while the lock is still held, so the session cannot
		/// become null before the caller uses it.
		/// </summary>
		private void ThrowIfNotConfigured_NoLock()
		{
			if (_kscSession == null)
				throw new KscServiceNotConfiguredException();
		}
	}
}
