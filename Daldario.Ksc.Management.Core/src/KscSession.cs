/*
 * Keeps one authenticated connection to a KSC server and exposes its group, virtual server, user,
 * ACL and action-wait operations as async calls. Each public call converts core model values to
 * client ones, runs the client call through HandleKscClientErrors, and converts the result back.
 * Failures are logged and mapped to service exceptions; connection-level errors also move
 * ConnectionStatus to Reconnecting and clear IsConnected. An optional background thread started by
 * RunUpdatesInBackground connects, refreshes the Connected status every update period, pings
 * between updates and reconnects after a failure. Dispose signals the stop event and joins that
 * thread before disposing the client.
 */
using Daldario.Ksc.Management.Client;
using Daldario.Ksc.Management.Core.Converters;
using Daldario.Ksc.Management.Interfaces;
using Daldario.Ksc.Management.Interfaces.Exceptions;
using Daldario.Ksc.Management.Model;
using Daldario.Ksc.Management.Model.ConnectionStatus;
using Daldario.Ksc.Management.Model.HstAccessControl;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Ksc.Management.Model.User;
using Daldario.Ksc.Management.Model.VServer;
using Daldario.VIIS.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Invariant = Common.ErrorHandling.Invariant;
using Configuration;
using Daldario.Ksc.Management.Client.Exceptions;

namespace Daldario.Ksc.Management.Core
{
    public class KscSession : IKscSession
    {
        /// <summary>
        /// Created in the constructor through KscClientFactory and shared by the public calls and
        /// the update thread; Dispose releases it and sets it to null.
        /// </summary>
        private IKscClient _kscClient;

        /// <summary>
        /// How long the update thread waits between Connected-status refreshes; that wait is split
        /// into slices of _pingInterval.
        /// </summary>
        private readonly TimeSpan _updatePeriod;
        /// <summary>
        /// Pause before each reconnect attempt, including the first one after a failure.
        /// </summary>
        private readonly TimeSpan _reconnectInterval;
        private readonly TimeSpan _pingInterval;

        private Thread _updateThread;

        /// <summary>
        /// Serialises the compare-and-replace of ConnectionStatus in SetConnectionState, which is
        /// reached both from the update thread and from public API callers through error mapping.
        /// </summary>
        private readonly object _connStatusLock = new();
        /// <summary>
        /// Manual reset, so once Dispose sets it, every later wait in the update, ping and
        /// reconnect loops returns at once and the thread winds down.
        /// </summary>
        private readonly ManualResetEvent _stopEvent = new(false);
        private readonly IComponentLogger _logger;
        private bool _isDisposed;

        /// <summary>
        /// Set true only by ConnectKsc after a successful Connect; cleared by SetConnectionState on
        /// a status change away from Connected and by a forbidden ping. The update thread reads it
        /// to choose between pinging and reconnecting.
        /// </summary>
        private bool IsConnected { get; set; }

        public KscSession(KscConfig kscConfig, IConfigDataProvider configDataProvider, IComponentLogger parentLogger)
        {
            // Address is required because the client is built from it here; the username and
            // password are read only when connecting.
            Invariant.IsNotNull(kscConfig, "kscConfig");
            Invariant.IsNotNull(kscConfig.ConnectionSettings, "ConnectionSettings");
            Invariant.IsNotNull(kscConfig.ConnectionSettings.Address, "Address");
            Invariant.IsNotNull(configDataProvider, "configDataProvider");
            Invariant.IsNotNull(parentLogger, "parentLogger");

            _logger = parentLogger.CreateChildLogger(GetType());
            _updatePeriod = configDataProvider.Ksc.VirtualServersUpdateInterval;
            _reconnectInterval = configDataProvider.Ksc.ReconnectInterval;
            _pingInterval = configDataProvider.Ksc.PingInterval;

            KscConfig = kscConfig;
            ConnectionStatus = new ConnectionStatusInfo(ConnectionState.Disconnected,
                    ConnectionStateReason.None, "Not connected", null);

            IsConnected = false;
            // The constructor does not connect; the client is first connected by ConnectKsc on the
            // update thread.
            _kscClient = KscClientFactory(KscConfig.ConnectionSettings.Address, _logger);
            _logger.Trace("KscSession: created");
        }

        public KscConfig KscConfig { get; private set; }
        public ConnectionStatusInfo ConnectionStatus { get; private set; }
        /// <summary>
        /// Static, so replacing it affects every session created afterwards; the extra client that
        /// CreateUser makes for a virtual server is built with new KscClient directly and does not
        /// use it.
        /// </summary>
        public static Func<string, IComponentLogger, IKscClient> KscClientFactory { get; set; } =
        (kscAddress, logger) => new KscClient(kscAddress, logger);

        public void RunUpdatesInBackground()
        {
            // Repeated calls do nothing once the thread exists, so one session runs at most one
            // update thread.
            if (_updateThread != null)
                return;

            _updateThread = new Thread(UpdateThreadProc);
            // A background thread does not keep the process alive on its own; Dispose still stops
            // and joins it.
            _updateThread.IsBackground = true;
            _updateThread.Start();
        }

        #region Public API

        /// <summary>
        /// Pairs with RemoveVirtualServer and RemoveGroup, which return the action id as a string;
        /// the string is parsed back into an ActionId before waiting.
        /// </summary>
        public async Task WaitFinalized(string actionId)
        {
            await HandleKscClientErrors(() => _kscClient.WaitActionFinalized(Management.Client.Model.ActionId.FromString(actionId))).ConfigureAwait(false);
        }

        public async Task<Management.Model.VServer.VirtualServer> AddVirtualServer(string name, KscGroupId parentGroupId)
        {
            return ClientToCoreConverter.ToVirtualServer(
                await HandleKscClientErrors(() =>
                    _kscClient.AddVServer(name, CoreToClientConverter.ToClientKscGroupId(parentGroupId))).ConfigureAwait(false));
        }

        public async Task<Management.Model.VServer.VirtualServer[]> GetVirtualServers(KscGroupId parentGroupId)
        {
            return ClientToCoreConverter.ToVirtualServerList(
                await HandleKscClientErrors(() =>
                    _kscClient.GetVServers(CoreToClientConverter.ToClientKscGroupId(parentGroupId))).ConfigureAwait(false));
        }

        public async Task<string> RemoveVirtualServer(VirtualServerId vServerId)
        {
            Management.Client.Model.ActionId result = await HandleKscClientErrors(() =>
                _kscClient.RemoveVServer(CoreToClientConverter.ToClientModel(vServerId))).ConfigureAwait(false);
            return result.AsString();
        }

        public async Task<UserId> CreateUser(CreateUserInfo userInfo, string vKscName = null)
        {
            // A blank or missing name uses the session's own client; otherwise the user is created
            // inside the named virtual server through a separate client.
            if (string.IsNullOrWhiteSpace(vKscName))
            {
                Management.Client.Model.User.UserId result = await HandleKscClientErrors(() =>
                    _kscClient.CreateUser(CoreToClientConverter.ToClientCreateUserInfo(userInfo))).ConfigureAwait(false);
                // A null id from the client is returned as null.
                return result == null ? null : UserId.FromInt(result.AsInt());
            }
            // The temporary client exists only for this call and is disposed when the method
            // returns, whether or not creation succeeds.
            using var vKscClient = new KscClient(KscConfig.ConnectionSettings.Address, _logger);
            // Connection errors of this temporary client still go through the session's error
            // mapping, so a failure here also moves the session's own ConnectionStatus to
            // Reconnecting.
            await HandleKscClientErrors(async () =>
            {
                try
                {
                    // The first attempt passes false; only after an unauthorized error are the
                    // same credentials retried with true. ConnectKsc uses the same order.
                    await vKscClient.Connect(
                        KscConfig.ConnectionSettings.Username,
                        KscConfig.ConnectionSettings.Password,
                        false, vKscName).ConfigureAwait(false);
                }
                catch (KscUnauthorizedException e)
                {
                    _logger.Trace(e, "KSC connection failed as internal user");
                    await vKscClient.Connect(
                        KscConfig.ConnectionSettings.Username,
                        KscConfig.ConnectionSettings.Password,
                        true, vKscName).ConfigureAwait(false);
                }
            });

            Management.Client.Model.User.UserId clientUserId = await HandleKscClientErrors(() =>
                vKscClient.CreateUser(CoreToClientConverter.ToClientCreateUserInfo(userInfo))).ConfigureAwait(false);
            return UserId.FromInt(clientUserId.AsInt());
        }

        public async Task DeleteUser(UserId userId)
        {
            await HandleKscClientErrors(() =>
                _kscClient.DeleteUser(CoreToClientConverter.ToClientUserId(userId))).ConfigureAwait(false);
        }

        public async Task<Management.Model.User.User[]> GetUsers(UserId userId, VirtualServerId vServerId)
        {
            return ClientToCoreConverter.ToUsers(
                await HandleKscClientErrors(() =>
                    _kscClient.GetUsers(
                        CoreToClientConverter.ToClientUserId(userId ?? UserId.AllUsers),
                        CoreToClientConverter.ToClientModel(vServerId)))
                    .ConfigureAwait(false));
        }

        public async Task<KscGroupId> AddGroup(string name, KscGroupId parentId = null)
        {
            // Without a parent, the predefined root group is looked up first, which costs one
            // extra server call.
            KscGroupId parentKscGroupId = parentId ?? await GetPredifinedRootGroupId().ConfigureAwait(false);
            return KscGroupId.FromInt((await HandleKscClientErrors(() =>
                _kscClient.AddGroupOrGetId(name, CoreToClientConverter.ToClientKscGroupId(parentKscGroupId))).ConfigureAwait(false)).AsInt());
        }

        public async Task<KscGroupId> GetGroupId(string name, KscGroupId parentId = null)
        {
            KscGroupId parentKscGroupId = parentId ?? await GetPredifinedRootGroupId().ConfigureAwait(false);
            Management.Client.Model.KscGroups.KscGroupId result = await HandleKscClientErrors(() =>
                _kscClient.GetGroupId(name, CoreToClientConverter.ToClientKscGroupId(parentKscGroupId))).ConfigureAwait(false);
            return KscGroupId.FromInt(result.AsInt());
        }

        public async Task<KscGroup> GetGroupInfoEx(KscGroupId groupId)
        {
            return ClientToCoreConverter.ToKscGroup(
                await HandleKscClientErrors(() =>
                    _kscClient.GetGroupInfoEx(CoreToClientConverter.ToClientKscGroupId(groupId))).ConfigureAwait(false));
        }

        public async Task<KscGroupId> GetPredifinedRootGroupId()
        {
            Management.Client.Model.KscGroups.KscGroupId result = await HandleKscClientErrors(() =>
                    _kscClient.GetPredifinedRootGroupId()).ConfigureAwait(false);
            return KscGroupId.FromInt(result.AsInt());
        }

        /// <summary>
        /// Defaults to removing the whole subtree; the returned action id can be passed to
        /// WaitFinalized.
        /// </summary>
        public async Task<string> RemoveGroup(KscGroupId groupId, Management.Model.RemoveGroupOptions option = Management.Model.RemoveGroupOptions.RemoveTree)
        {
            Management.Client.Model.ActionId result = await HandleKscClientErrors(() =>
                _kscClient.RemoveGroup(CoreToClientConverter.ToClientKscGroupId(groupId), CoreToClientConverter.ToClientRemoveGroupOptions(option))).ConfigureAwait(false);
            return result.AsString();
        }

        public async Task<AclParameters> GetVServerAcl(VirtualServerId vServerId)
        {
            return ClientToCoreConverter.ToAclParameters(
                await HandleKscClientErrors(() =>
                    _kscClient.GetVServerAcl(CoreToClientConverter.ToClientModel(vServerId))).ConfigureAwait(false));
        }

        public async Task SetVServerAcl(VirtualServerId vServerId, AclParameters aclParameters, bool checkCurrentUserAce)
        {
            await HandleKscClientErrors(() =>
                _kscClient.SetVServerAcl(CoreToClientConverter.ToClientModel(vServerId), CoreToClientConverter.ToClientAclParameters(aclParameters), checkCurrentUserAce)).ConfigureAwait(false);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs on the update thread. After the first connect attempt, each cycle either refreshes
        /// the Connected status and waits out the update period with pings, or, when disconnected,
        /// blocks in ReconnectProc until a connection succeeds or stop is signalled.
        /// </summary>
        private void UpdateThreadProc()
        {
            _logger.Trace("KscSession: Update thread started");
            ConnectKsc().GetAwaiter().GetResult();

            DateTime nextUpdateTime = DateTime.UtcNow;

            while (!_stopEvent.WaitOne(0))
            {
                try
                {
                    if (IsConnected)
                    {
                        // Taken before the refresh, so the period counts from the start of the
                        // cycle. With a 60 s period and a refresh that returns at once, the
                        // following ping wait lasts about 60 s.
                        nextUpdateTime = DateTime.UtcNow + _updatePeriod;


                        // Repeating the same Connected status changes nothing after the first
                        // time, because SetConnectionState ignores identical values. It matters
                        // after a reconnect, when it replaces the Reconnecting status.
                        SetConnectionState(
                            ConnectionState.Connected,
                            ConnectionStateReason.None,
                            string.Empty,
                            null);
                    }
                }
                catch (Exception e)
                {
                    _logger.Info(e, "Failed to process update info from ksc.");
                }

                // A status change from an API error leaves IsConnected false here; continue
                // rechecks the stop event before the next cycle.
                if (!IsConnected)
                {
                    ReconnectProc();
                    continue;
                }

                var currentTime = DateTime.UtcNow;

                // Skipped when the period has already passed, so the next cycle starts
                // immediately.
                if (nextUpdateTime > currentTime)
                    WaitingPingProc(nextUpdateTime - currentTime);
            }
            _logger.Trace("KscSession: Update thread stopped");
        }

        /// <summary>
        /// Waits up to maxTime in slices of _pingInterval, pinging after each full slice, and hands
        /// over to ReconnectProc as soon as the session is found disconnected. Example: maxTime 50
        /// s and an interval of 20 s give waits of 20, 20 and 10 s, with pings after the first two
        /// only.
        /// </summary>
        private void WaitingPingProc(TimeSpan maxTime)
        {
            DateTime endTime = DateTime.UtcNow + maxTime;

            while (!_stopEvent.WaitOne(0))
            {
                DateTime currentTime = DateTime.UtcNow;

                if (currentTime > endTime)
                    break;

                DateTime pingTime = DateTime.UtcNow + _pingInterval;

                if (pingTime > endTime)
                    pingTime = endTime;

                TimeSpan pingWaitTimeSpan = pingTime - currentTime;

                // Returns at once when Dispose signals stop.
                if (_stopEvent.WaitOne(pingWaitTimeSpan))
                    break;

                // A shortened slice means endTime has been reached, so the caller's next cycle
                // takes over instead of another ping.
                if (pingWaitTimeSpan < _pingInterval)
                    break;

                try
                {
                    if (IsConnected)
                    {
                        _kscClient.Ping().GetAwaiter().GetResult();
                    }
                }
                catch (KscForbiddenException e)
                {
                    // A forbidden ping is treated as an expired token and forces a reconnect;
                    // other ping failures are only logged and leave the connection state as it is.
                    IsConnected = false;
                    _logger.Info(e, "Token is expired");
                }
                catch (Exception e)
                {
                    _logger.Info(e, "Failed to ping KSC");
                }

                if (!IsConnected)
                {
                    // Returning after the reconnect ends the wait early, so the caller refreshes
                    // the status on its next cycle.
                    ReconnectProc();
                    return;
                }
            }
        }

        /// <summary>
        /// Retries ConnectKsc after each _reconnectInterval pause until it succeeds or the stop
        /// event is set; even the first attempt waits one interval.
        /// </summary>
        private void ReconnectProc()
        {
            while (!IsConnected)
            {
                if (_stopEvent.WaitOne(_reconnectInterval))
                {
                    break;
                }
                ConnectKsc().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Never throws. Callers reach it only while IsConnected is false, so a failure leaves it
        /// false. The error is logged and passed through ProcessKscServiceError, which records a
        /// Reconnecting status.
        /// </summary>
        private async Task ConnectKsc()
        {
            _logger.Trace($"Connecting to KSC '{KscConfig?.ConnectionSettings?.Address}'");
            await LogErrors_NoThrow(async () =>
            {
                try
                {
                    // Tried with false first; an unauthorized reply triggers one retry with true,
                    // and a failure of that retry escapes to LogErrors_NoThrow.
                    await _kscClient.Connect(
                        KscConfig.ConnectionSettings.Username,
                        KscConfig.ConnectionSettings.Password,
                        false).ConfigureAwait(false);
                    IsConnected = true;
                }
                catch (KscUnauthorizedException e)
                {
                    _logger.Trace(e, "KSC connection failed as internal user");
                    await _kscClient.Connect(
                        KscConfig.ConnectionSettings.Username,
                        KscConfig.ConnectionSettings.Password,
                        true).ConfigureAwait(false);
                    IsConnected = true;
                }
            });

            if (IsConnected)
                _logger.Trace($"Connected to KSC '{KscConfig?.ConnectionSettings?.Address}'");
            else
                _logger.Info($"Failed to connect to KSC '{KscConfig?.ConnectionSettings?.Address}'");
        }

        #region KSC Client error handling

        /// <summary>
        /// Every exception from func is logged and rethrown as its mapped exception, and the
        /// mapping may also update ConnectionStatus.
        /// </summary>
        private async Task HandleKscClientErrors(Func<Task> func)
        {
            try
            {
                await func().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ProcessKscServiceError(ex);
            }
        }

        private async Task<T> HandleKscClientErrors<T>(Func<Task<T>> func)
        {
            try
            {
                return await func().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ProcessKscServiceError(ex);
            }
        }

        /// <summary>
        /// Used where no caller can handle the error. The mapped exception is discarded but its
        /// effect on ConnectionStatus is kept, and the error is logged twice: once here and once
        /// inside the mapping.
        /// </summary>
        private async Task LogErrors_NoThrow(Func<Task> func)
        {
            try
            {
                await func().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "KSC: An exception was not handled");
                ProcessKscServiceError(ex);
            }
        }

        /// <summary>
        /// Request-level errors (password policy, existing user, not found) are only wrapped.
        /// Protocol, forbidden, unauthorized, untrusted, connection and unknown errors also set a
        /// Reconnecting status with a matching reason. The first matching arm decides.
        /// </summary>
        private Exception ProcessKscServiceError(Exception exception)
        {
            _logger.Info(exception, "KSC: error during processing request");
            return exception switch
            {
                KscPasswordPolicyException => new KscServicePasswordPolicyException(exception),
                KscUserAlreadyExistsException => new KscServiceUserAlreadyExistsException(exception),
                KscNotFoundException => new KscServiceNotFoundException(exception),
                KscProtocolException => ProcessKscServiceProtocolException(exception),
                KscForbiddenException => ProcessKscServiceForbiddenException(exception),
                KscUnauthorizedException => ProcessKscServiceUnauthorizedException(exception),
                KscUntrustedException => ProcessKscServiceUntrustedException(exception),
                KscConnectionException => ProcessKscServiceConnectionException(exception),
                _ => ProcessUnknownKscServiceException(exception)
            };

            // Every connection-level failure reports the reconnecting state with a reason.
            // SetConnectionState then clears IsConnected, so the update thread reconnects.
            Exception ProcessKscServiceProtocolException(Exception e)
            {
                SetConnectionState(
                    ConnectionState.Reconnecting,
                    ConnectionStateReason.ServerError,
                    e.Message,
                    e);
                return new KscServiceProtocolException(e);
            }

            Exception ProcessKscServiceForbiddenException(Exception e)
            {
                SetConnectionState(
                    ConnectionState.Reconnecting,
                    ConnectionStateReason.NotEnoughPrivileges,
                    e.Message,
                    e);
                return new KscServiceForbiddenException(e);
            }

            Exception ProcessKscServiceUnauthorizedException(Exception e)
            {
                SetConnectionState(
                    ConnectionState.Reconnecting,
                    ConnectionStateReason.InvalidCredentials,
                    e.Message,
                    e);
                return new KscServiceUnauthorizedException(e);
            }

            Exception ProcessKscServiceUntrustedException(Exception e)
            {
                SetConnectionState(
                    ConnectionState.Reconnecting,
                    ConnectionStateReason.InvalidCertificate,
                    e.Message,
                    e);
                return new KscServiceUntrustedException(e);
            }

            Exception ProcessKscServiceConnectionException(Exception e)
            {
                SetConnectionState(
                    ConnectionState.Reconnecting,
                    ConnectionStateReason.NetworkError,
                    e.Message,
                    e);
                return new KscServiceConnectionException(exception);
            }

            Exception ProcessUnknownKscServiceException(Exception e)
            {
                SetConnectionState(
                    ConnectionState.Reconnecting,
                    ConnectionStateReason.UnknownError,
                    e.Message,
                    e);
                // Unrecognised exceptions are returned unwrapped, so callers rethrow the original
                // type.
                return e;
            }

        }

        /// <summary>
        /// Replaces the status only when state, reason, message or error differs. The error is
        /// compared by reference, so a new exception object always counts as a change. Only a
        /// change away from Connected clears IsConnected, and nothing here sets it back.
        /// </summary>
        private void SetConnectionState(
            ConnectionState state, ConnectionStateReason reason, string message, Exception? err = null)
        {
            lock (_connStatusLock)
            {
                ConnectionStatusInfo oldState = ConnectionStatus;

                if (oldState.ConnectionState != state ||
                    oldState.ConnectionStateReason != reason ||
                    oldState.Message != message ||
                    oldState.LastError != err)
                {
                    _logger.Trace($"KscSession: ConnectionState changed: state: '{state}', reason: '{reason}', message: '{message}'");
                    ConnectionStatus = new ConnectionStatusInfo(state, reason, message, err);

                    if (state != ConnectionState.Connected)
                        IsConnected = false;
                }
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// With disposing false, the only effect is to mark the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (disposing)
            {
                // The join is skipped when the thread was never started, or when Dispose runs on
                // the update thread itself, because joining there would block forever.
                if (_updateThread != null &&
                    _updateThread.ThreadState.HasFlag(ThreadState.Unstarted) == false &&
                    Thread.CurrentThread.ManagedThreadId != _updateThread.ManagedThreadId)
                {
                    _stopEvent.Set();
                    _updateThread.Join();
                }

                // Cleared only after the thread has stopped, because the connect code dereferences
                // KscConfig.
                KscConfig = null;
                _kscClient?.Dispose();
                _kscClient = null;
            }

            // Set on both paths so that later calls return at once.
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #endregion
    }
}
