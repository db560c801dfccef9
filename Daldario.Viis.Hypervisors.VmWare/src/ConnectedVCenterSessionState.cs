/*
 * Keeps the state of a vCenter session that is logged in, and loads its service content, hosts and
 * system roles from the live service on first use through `CachedValueContext`. Each backing field
 * is passed by `ref` together with a factory that blocks on the async call. Hosts come from a
 * container view over the root folder, read by property queries. Roles come from the authorization
 * manager. Logout, or a failed liveness probe in `ValidateSessionState`, asks the owner through
 * `_setCurrentSessionState` to switch to the disconnected state that `_getDisconnectedState`
 * supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.VmWare.Extensions;
using Configuration;
using Daldario.VIIS.Logging;
using VimApi;
using VmWareConnector;


namespace Daldario.Viis.Hypervisors.VmWare
{
    public class ConnectedVCenterSessionState : IVCenterSessionState
    {
        public VimApi.VimPortType Service { get; }
        /// <summary>
        /// Every other member that reads `Content` goes through this getter, so the first one to do
        /// so runs the retrieval. The result must pass `ThrowIfApiTypeIsNotVCenter` before it is
        /// stored.
        /// </summary>
        public VimApi.ServiceContent Content => CachedValueContext.GetValue(ref _serviceContentCache, () =>
            Service.RetrieveServiceContentAsync(KnownMoRefs.ServiceInstanceReference)
                .GetResult()
                .ThrowIfApiTypeIsNotVCenter());
        /// <summary>
        /// The view is built with `recursive` set to true, so hosts nested in folders below the
        /// root folder are included. The query follows the view's `view` property and reads only
        /// `name`. A host whose construction throws is reported with its name through the error
        /// delegate. `ToList` makes the result match the `IList&lt;Host&gt;` cache field.
        /// </summary>
        public IEnumerable<Host> Hosts => CachedValueContext.GetValue(ref _hostsCache, () => 
            QueryBuilder.StartFromRootObject(Service.CreateContainerViewAsync(new CreateContainerViewRequest(Content.viewManager, Content.rootFolder, new[] { VmWareObjectType.HostSystem.ToString() }, true))
                    .GetResult()
                    .returnval)
                .ExploreTraversalPath(TraversePath.StartFrom(VmWareObjectType.ContainerView, "view"))
                .SelectPropertyValues(VmWareObjectType.HostSystem, "name")
                .PerformQueryOn(_vCenterSession)
                .Select(content => new 
                {
                    HostReference = content.obj, 
                    HostName = content.GetPropertyValue<string>("name")
                })
                .SelectNoThrow(hostDescriptor => new Host(_vCenterSession, hostDescriptor.HostReference, hostDescriptor.HostName, _sshClientFactory, _configDataProvider, _logger),
                    (hostDescriptor, ex) => _logger.Error($"Failed to initialize host for '{hostDescriptor.HostName}':\n{ex}"))
                .ToList());
        /// <summary>
        /// `Single` expects the query on the authorization manager to yield exactly one object
        /// content. Each `AuthorizationRole` in its `roleList` then becomes one `Role`.
        /// </summary>
        public IEnumerable<Role> SystemRoles => CachedValueContext.GetValue(ref _systemRolesCache, () => 
            QueryBuilder.StartFromRootObject(Content.authorizationManager)
                .SelectPropertyValues(VmWareObjectType.AuthorizationManager, "roleList")
                .PerformQueryOn(_vCenterSession)
                .Select(objectContent => objectContent.GetPropertyValue<AuthorizationRole[]>("roleList"))
                .Single()
                .Select(role => new Role(role))
                .ToList());


        /// <summary>
        /// The state does not switch itself. `getDisconnectedState` builds or returns the next
        /// state, and `setCurrentSessionState` hands it to the owner.
        /// </summary>
        public ConnectedVCenterSessionState(VCenterSession vCenterSession, VimApi.VimPortType serviceDescriptor,
            Func<DisconnectedVCenterSessionState> getDisconnectedState, Action<IVCenterSessionState> setCurrentSessionState,
            ISshClientFactory ssClientFactory, IConfigDataProvider configDataProvider, IComponentLogger parentComponentLogger)
        {
            _vCenterSession = vCenterSession;
            _getDisconnectedState = getDisconnectedState;
            _setCurrentSessionState = setCurrentSessionState;
            Service = serviceDescriptor;
            _sshClientFactory = ssClientFactory;
            _configDataProvider = configDataProvider;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public void Connect(VirtualInfrastructureConnectionSettings withConnectionSettings)
        {
            // Already connected;
        }

        public bool IsConnected => true;

        public void Disconnect()
        {
            // This may trigger the first `Content` retrieval. If the logout throws, the exception
            // propagates and the state is not switched.
            Service.LogoutAsync(Content.sessionManager).GetResult();
            TransitSessionToDisconnectedState();
        }

        public void ValidateSessionState()
        {
            try
            {
                // A cheap call used only as a probe. Its result is ignored, and any exception
                // counts as a lost connection.
                Service.CurrentTimeAsync(KnownMoRefs.ServiceInstanceReference).GetResult();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Connection has been lost");
                // The exception is logged and swallowed, so callers learn of the loss only through
                // the new state.
                TransitSessionToDisconnectedState();
            }
        }

        #region private details

        private readonly VCenterSession _vCenterSession;
        private readonly Func<DisconnectedVCenterSessionState> _getDisconnectedState;
        private readonly Action<IVCenterSessionState> _setCurrentSessionState;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly IConfigDataProvider _configDataProvider;
        private readonly IComponentLogger _logger;

        private ServiceContent _serviceContentCache;
        private IList<Host> _hostsCache;
        private IList<Role> _systemRolesCache;

        /// <summary>
        /// When created by `DisconnectedVCenterSessionState.Connect`, the factory returns that same
        /// disconnected instance.
        /// </summary>
        private void TransitSessionToDisconnectedState() => _setCurrentSessionState(_getDisconnectedState());

        #endregion
    }
}
