/*
 * Holds one vCenter connection as a state object plus a background keep-alive loop. The current
 * state starts disconnected and swaps itself through a setter callback given at construction, so
 * Connect, Disconnect and validation are delegated to whichever state is current. Service,
 * Content, SystemRoles and ManagedHosts check the connection first and throw a
 * DiagnosticsException when it is down. Connect starts a loop that validates the connection on a
 * fixed interval until Disconnect cancels it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Configuration;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using VimApi;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.VmWare
{
    public class VCenterSession : IVirtualInfrastructureEx
    {
        private readonly VirtualInfrastructureConnectionSettings _connectionSettings;
        private readonly IComponentLogger _logger;

        private IVCenterSessionState _currentSessionState;

        private CancellationTokenSource? _cancellationTokenSource;
        
        public VCenterSession(
            VirtualInfrastructureConnectionSettings sessionConnectionSettings,
            ISshClientFactory sshClientFactory,
            IConfigDataProvider configDataProvider, 
            IComponentLogger parentComponentLogger)
        {
            Name = sessionConnectionSettings.Address.AsString;
            _connectionSettings = sessionConnectionSettings;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
            // States call this callback to install their successor, which is how IsConnected and
            // the accessors change after Connect or Disconnect.
            _currentSessionState = new DisconnectedVCenterSessionState(
                this,
                stateToSet => _currentSessionState = stateToSet,
                sshClientFactory,
                configDataProvider,
                _logger);
        }

        [JsonIgnore]
        public string Id => "__SessionRoot";

        [JsonIgnore]
        public string Name { get; }

        [JsonIgnore]
        public HypervisorType HypervisorType => HypervisorType.VmWare;

        [JsonIgnore]
        public IEnumerable<IVirtualInfrastructureEx> ManagedHosts
            => RetrieveInConnectedStateOnlyOrThrow(() => _currentSessionState.Hosts);

        public void Connect()
        {
            _currentSessionState.Connect(_connectionSettings);
            
            // The loop starts only after the state's Connect returns, so a failed connection
            // leaves no loop running.
            _cancellationTokenSource = new CancellationTokenSource();
            KeepAliveAsync();
        }

        [JsonIgnore]
        public bool IsConnected => _currentSessionState.IsConnected;

        public void Disconnect()
        {
            _currentSessionState.Disconnect();
            // Cancelling ends the pending delay with an exception that the loop catches and logs
            // as a warning.
            _cancellationTokenSource?.Cancel();
        }

        public void Dispose()
        {
            // Disconnect runs only while connected; the token source is disposed either way.
            if (IsConnected)
            {
                Disconnect();
            }
            
            _cancellationTokenSource?.Dispose();
        }

        public void ValidateConnection()
        {
            _currentSessionState.ValidateSessionState();
        }

        [JsonIgnore]
        public VimPortType Service => RetrieveInConnectedStateOnlyOrThrow(() => _currentSessionState.Service);

        [JsonIgnore]
        public ServiceContent Content => RetrieveInConnectedStateOnlyOrThrow(() => _currentSessionState.Content);

        [JsonIgnore]
        public IEnumerable<Role> SystemRoles => RetrieveInConnectedStateOnlyOrThrow(() => _currentSessionState.SystemRoles);

        private T RetrieveInConnectedStateOnlyOrThrow<T>(Func<T> retrieveResult)
        {
            ThrowIfNotConnected();
            return retrieveResult.Invoke();
        }

        private void ThrowIfNotConnected()
        {
            if (!IsConnected)
            {
                throw new DiagnosticsException(ProblemCodes.NoActiveVCenterSession, RecommendationCodes.ConnectToVCenter);
            }
        }

        /// <summary>
        /// The whole body sits in a try block because an exception escaping an async void method
        /// cannot be observed by the caller.
        /// </summary>
        private async void KeepAliveAsync()
        {
            try
            {
                while (!_cancellationTokenSource!.IsCancellationRequested)
                {
                    await Task.Delay(ConnectionDefaults.RefreshConnectionStateTimeoutMilliseconds, _cancellationTokenSource!.Token);

                    // While disconnected, the loop keeps waiting without validating; any exception
                    // from validation ends the loop after one warning.
                    if (IsConnected)
                    {
                        ValidateConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Error while keeping connection with {Name} alive");
            }
        }
    }
}
