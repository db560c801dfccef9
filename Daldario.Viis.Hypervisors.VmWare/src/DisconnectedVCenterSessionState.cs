/*
 * Stands for a vCenter session with no login. `Connect` authorizes against the given settings and
 * replaces itself with a connected state. Every data member (`Hosts`, `Service`, `Content`,
 * `SystemRoles`) throws `InvalidOperationException`, while `Disconnect` and `ValidateSessionState`
 * do nothing.
 */
using System;
using System.Collections.Generic;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Configuration;
using Daldario.VIIS.Logging;
using VimApi;


namespace Daldario.Viis.Hypervisors.VmWare
{
    public class DisconnectedVCenterSessionState : IVCenterSessionState
    {
        public DisconnectedVCenterSessionState(VCenterSession vCenterSession, Action<IVCenterSessionState> setCurrentSessionState, ISshClientFactory sshClientFactory, IConfigDataProvider configDataProvider, IComponentLogger parentComponentLogger)
        {
            _vCenterSession = vCenterSession;
            _setCurrentSessionState = setCurrentSessionState;
            _sshClientFactory = sshClientFactory;
            _configDataProvider = configDataProvider;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public void Connect(VirtualInfrastructureConnectionSettings withConnectionSettings)
        {
            VimServiceConnectorAdapter.ConnectAuthorized(withConnectionSettings, _logger, out var serviceDescriptor, out var serviceContent);
            // `() => this` makes a later disconnect return to this same instance. The connected
            // state receives the parent logger, so its own child logger sits beside this one
            // rather than under it.
            _setCurrentSessionState(new ConnectedVCenterSessionState(_vCenterSession, serviceDescriptor, () => this, _setCurrentSessionState, _sshClientFactory, _configDataProvider, _logger.ParentComponentLogger()));
        }

        public bool IsConnected => false;

        public void Disconnect()
        {
            // Already disconnected
        }

        public void ValidateSessionState()
        {
        }

        public IEnumerable<Host> Hosts => ThrowInvalidOperationException<IEnumerable<Host>>();
        public VimApi.VimPortType Service => ThrowInvalidOperationException<VimApi.VimPortType>();
        public VimApi.ServiceContent Content => ThrowInvalidOperationException<VimApi.ServiceContent>();
        public IEnumerable<Role> SystemRoles => ThrowInvalidOperationException<IEnumerable<Role>>();

        #region private details

        private readonly VCenterSession _vCenterSession;
        private readonly Action<IVCenterSessionState> _setCurrentSessionState;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly IConfigDataProvider _configDataProvider;
        private readonly IComponentLogger _logger;
        
        /// <summary>
        /// The generic return type lets one throwing helper serve as the expression body of getters
        /// of any type.
        /// </summary>
        private static T ThrowInvalidOperationException<T>() => throw new InvalidOperationException("Operation request cannot be satisfied in the " +
                                                                                                    "disconnected session state");
        #endregion
    }
}
