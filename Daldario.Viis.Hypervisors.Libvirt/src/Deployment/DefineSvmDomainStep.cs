/*
 * Defines the secure VM's libvirt domain on the host inside a job, then exposes it as a
 * LibvirtVirtualMachine. The session and the description file path come through delegates that are
 * read only when the job body runs, so earlier steps can supply them. Inside the job, the domain
 * is defined and made autostart, then SecureVirtualMachine is set, then an undefine step is handed
 * to the rollback registrar, in that order.
 */
using System;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Libvirt.Deployment.Rollback;
using Daldario.Viis.Hypervisors.Libvirt.Extensions;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;


namespace Daldario.Viis.Hypervisors.Libvirt.Deployment
{
    public class DefineSvmDomainStep : IDeployStep
    {
        private readonly ScriptsExecutionSessionBase _scriptsExecutionSession;
        /// <summary>
        /// Called inside the job. The returned path itself, not the file's content, is passed to
        /// the define script.
        /// </summary>
        private readonly Func<UnixPath> _getSvmDomainDescriptionFilePath;
        private readonly Func<LibvirtDeploymentSession> _getDeploymentSession;
        /// <summary>
        /// Receives the undefine step that reverses this one. It is invoked only after the domain
        /// has been defined and marked autostart, so an exception before that leaves nothing
        /// queued.
        /// </summary>
        private readonly Action<UndefineSvmDomainStep> _registerRollbackStep;
        private readonly IComponentLogger _logger;

        public DefineSvmDomainStep(
            ScriptsExecutionSessionBase scriptsExecutionSession,
            Func<UnixPath> getSvmDomainDescriptionFilePath,
            Func<LibvirtDeploymentSession> getDeploymentSession,
            Action<UndefineSvmDomainStep> registerRollbackStep,
            IComponentLogger parentComponentLogger)
        {
            _scriptsExecutionSession = scriptsExecutionSession;
            _getSvmDomainDescriptionFilePath = getSvmDomainDescriptionFilePath;
            _getDeploymentSession = getDeploymentSession;
            _registerRollbackStep = registerRollbackStep;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public IJob Run(ISettingsProvider settingsProvider)
        {
            return TaskJob.StartNew("Define SVM image step", (progressToken, cancellationToken) =>
                {
                    var deploymentSession = _getDeploymentSession();

                    var svmGeneralSettings = settingsProvider.GetSettings<SvmGeneralSettings>();

                    deploymentSession.DefineSvmDomain(_getSvmDomainDescriptionFilePath(), svmGeneralSettings.Name);

                    SecureVirtualMachine = new LibvirtVirtualMachine(
                        svmGeneralSettings.Name, _scriptsExecutionSession, _logger);

                    _registerRollbackStep(
                        new UndefineSvmDomainStep(SecureVirtualMachine.Name, deploymentSession));
                }, _logger);
        }

        public string Name => GetType().Name;

        public bool TreatErrorAsWarning => false;

        /// <summary>
        /// Null until the job reaches the assignment inside Run.
        /// </summary>
        public LibvirtVirtualMachine SecureVirtualMachine { get; private set; }
    }
}
