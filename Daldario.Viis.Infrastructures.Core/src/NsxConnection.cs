/*
 * Wraps one NSX facade with a background health check and threat tagging. Connect starts a
 * periodic task that checks the facade's connection every 30 seconds and reconnects when needed.
 * The first successful check sets _connected, which RegisterThreat and UnregisterThreat require.
 * Check and tagging failures are not propagated: they set ConnectionWarning, and the next
 * successful check clears it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Utils;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.Viis.Infrastructures.Model.Threat;

namespace Daldario.Viis.Infrastructures.Core
{
    public class NsxConnection : INsxConnection
    {
        private readonly TimeSpan _reconnectInterval = TimeSpan.FromSeconds(30);
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly IComponentLogger _logger;
        private readonly INsxFacade _nsxFacade;
        /// <summary>
        /// Only a successful check assigns this flag, and nothing here resets it. After one
        /// success, calls are allowed even while ConnectionWarning reports a problem.
        /// </summary>
        private bool _connected;
        private Task _checkConnectionStateTask;

        public NsxConnectionSettings NsxConnectionSettings => _nsxFacade.NsxConnectionSettings;
        public InfrastructureWarningType? ConnectionWarning { get; private set; }

        public NsxConnection(INsxFacade nsxFacade, IComponentLogger parentComponentLogger)
        {
            // A random number is added to the child logger so that log lines from separate
            // connections can be told apart.
            _logger = parentComponentLogger.CreateChildLogger(GetType(), new Random().Next().ToString());
            _nsxFacade = nsxFacade;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void Connect()
        {
            ConnectionWarning = null;
            _checkConnectionStateTask = StaticPeriodicTask.RunThenWait(CheckNsxConnectionState, _reconnectInterval, _cancellationTokenSource.Token, _logger);
        }

        #region ISecurityService

        public void RegisterThreat(string machineUuid, Threat threat)
        {
            // Throws NsxNotConnectedException until the first check has succeeded. Facade errors
            // after that are logged and turned into a warning rather than rethrown.
            ThrowIfNotConnected();

            try
            {
                _nsxFacade.RegisterThreat(machineUuid, threat);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Set security tag failed.");
                ConnectionWarning = InfrastructureWarningType.NsxConnectionProblem;
            }
        }

        public void UnregisterThreat(string machineUuid, ThreatType threatType)
        {
            ThrowIfNotConnected();

            try
            {
                _nsxFacade.UnregisterThreat(machineUuid, threatType);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Clear security tag failed.");
                ConnectionWarning = InfrastructureWarningType.NsxConnectionProblem;
            }

        } 

        #endregion

        /// <summary>
        /// Cancels the periodic task and waits at most one minute for it before disconnecting the
        /// facade.
        /// </summary>
        public void Disconnect()
        {
            _cancellationTokenSource.Cancel();
            // The null-conditional covers Disconnect without a prior Connect. If Wait times out it
            // returns false, and the facade is disconnected anyway.
            _checkConnectionStateTask?.Wait(TimeSpan.FromMinutes(1));
            _nsxFacade.Disconnect();
        }

        /// <summary>
        /// As an async void method, it returns to the periodic runner at its first pending await,
        /// so the runner does not wait for the check or reconnect to finish. Exceptions are caught
        /// here because none could reach the caller.
        /// </summary>
        private async void CheckNsxConnectionState()
        {
            try
            {
                _logger.Info($"Check connection for NSX service {_nsxFacade.NsxConnectionSettings.Address}");
                if (!await _nsxFacade.CheckConnection())
                {
                    await _nsxFacade.Connect();
                }

                _connected = true;
                ConnectionWarning = null;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error while connecting to NSX service {_nsxFacade.NsxConnectionSettings.Address}");
                ConnectionWarning = InfrastructureWarningType.NsxConnectionProblem;
            }
        }

        private void ThrowIfNotConnected()
        {
            if (!_connected)
            {
                throw new NsxNotConnectedException();
            }
        }
    }
}
