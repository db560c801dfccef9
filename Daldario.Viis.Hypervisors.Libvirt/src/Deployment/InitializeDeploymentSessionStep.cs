/*
 * Creates the libvirt deployment session inside a job and keeps it in DeploymentSession for later
 * steps to read. Initialize is given the root name "deployment", adds a random suffix to it, and
 * blocks until the session's scripts are uploaded.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;


namespace Daldario.Viis.Hypervisors.Libvirt.Deployment
{
    public class InitializeDeploymentSessionStep : IDeployStep
    {
        private readonly ScriptsExecutionSessionBase _scriptsExecutionSession;
        private readonly IComponentLogger _logger;

        public InitializeDeploymentSessionStep(
            ScriptsExecutionSessionBase scriptsExecutionSession, IComponentLogger parentComponentLogger)
        {
            _scriptsExecutionSession = scriptsExecutionSession;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public IJob Run(ISettingsProvider settingsProvider)
        {
            return TaskJob.StartNew("Libvirt deployment session initialization", (progressToken, cancellationToken) =>
            {
                DeploymentSession = LibvirtDeploymentSession.Initialize(
                    _scriptsExecutionSession, "deployment", _logger);
            }, _logger);
        }

        public string Name => GetType().Name;

        public bool TreatErrorAsWarning => false;

        /// <summary>
        /// Null until the job finishes the Initialize call, and stays null if Initialize throws.
        /// </summary>
        public LibvirtDeploymentSession DeploymentSession { get; private set; }
    }
}
