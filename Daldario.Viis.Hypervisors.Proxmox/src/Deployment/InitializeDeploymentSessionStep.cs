using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox.Deployment
{
    /// <summary>
    ///     The implementation of the deploy step to initialize a deployment session.
    /// </summary>
    public class InitializeDeploymentSessionStep : IDeployStep
    {
        private readonly Func<ScriptsExecutionSessionBase> _getScriptsExecutionSession;
        private readonly IComponentLogger _logger;

        /// <summary>
        ///     <see cref="InitializeDeploymentSessionStep" /> constructor.
        /// </summary>
        /// <param name="getScriptsExecutionSession">The method to get a session for executing scripts on a remote machine.</param>
        /// <param name="parentComponentLogger">The logger.</param>
        public InitializeDeploymentSessionStep(
            Func<ScriptsExecutionSessionBase> getScriptsExecutionSession,
            IComponentLogger parentComponentLogger)
        {
            _getScriptsExecutionSession = getScriptsExecutionSession;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        /// <summary>
        ///     A deployment session.
        /// </summary>
        public ProxmoxDeploymentSession DeploymentSession { get; private set; }

        /// <inheritdoc />
        public string Name => GetType().Name;

        /// <inheritdoc />
        public IJob Run(ISettingsProvider settingsProvider)
        {
            return TaskJob.StartNew(
                "Proxmox deployment session initialization",
                (progressToken, cancellationToken) =>
                {
                    // The session is created when the job runs and exposed through
                    // DeploymentSession for later steps; it stays null until this job finishes.
                    DeploymentSession = ProxmoxDeploymentSession.Initialize(
                        _getScriptsExecutionSession.Invoke(),
                        "deployment",
                        _logger);
                },
                _logger
            );
        }

        /// <inheritdoc />
        public bool TreatErrorAsWarning => false;
    }
}
