/*
 * Deployment step that can bind network settings to the SVM's adapter MAC addresses and then
 * starts a job running the configured SSH commands on the machine. Run gathers the connection,
 * network and configuration settings and resolves the SSH address once. It then passes
 * ConfigureVirtualMachineHelper a factory that opens the connection later, inside the job.
 */
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using System;
using System.Linq;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment
{
    /// <summary>
    /// Contains logic that allows you to configure the virtual machine (defined on the server).
    /// </summary>
    public class ConfigureVirtualMachineStep : IDeployStep
    {
        private readonly Func<IVirtualMachine> _getSvm;
        private readonly Func<string> _getSshSessionIpAddress;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly IComponentLogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureVirtualMachineStep"/> class.
        /// </summary>
        public ConfigureVirtualMachineStep(
            Func<string> getSshSessionIpAddress,
            ISshClientFactory sshClientFactory,
            Func<IVirtualMachine> getSvm,
            IComponentLogger parentComponentLogger)
        {
            _getSshSessionIpAddress = getSshSessionIpAddress;
            _getSvm = getSvm;
            _sshClientFactory = sshClientFactory;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }
        /// <inheritdoc/>
        public IJob Run(ISettingsProvider settingsProvider)
        {
            var svmConnectionCredentials = settingsProvider.GetSettings<SvmConnectionSettings>();
            var networkSettings = settingsProvider.GetSettings<NetworkListSettings>();
            // When interface binding is required, MACs are written into the NetworkListSettings
            // instance returned by the provider before the job is created. _getSvm is called only
            // in this branch.
            if (networkSettings.BindingInterfacesIsRequired)
            {
                ConfigureVirtualMachineHelper.UpdateNetworkListWithMacAddress(_getSvm(), networkSettings, _logger);
            }

            var svmConfigurationSettings = settingsProvider.GetSettings<SvmConfigurationSettings>();
            // The address is read here and captured by the lambda below. The job therefore
            // connects to the value current at Run time, even if the delegate would later return a
            // different one.
            string sshSessionIpAddress = _getSshSessionIpAddress();
            TaskJob job = ConfigureVirtualMachineHelper.CreateConfigurationJob(
                Name,
                svmConfigurationSettings.Commands.ToList(),
                () => _sshClientFactory.GetConnected(
                    sshSessionIpAddress,
                    new Maybe<ServicePort>(),
                    svmConnectionCredentials.UserName,
                    svmConnectionCredentials.Password,
                    true,
                    sshSessionIpAddress,
                    false,
                    _logger,
                    null),
                _logger);

            // The helper returns an unstarted job, and it is started here, so callers receive a
            // job that is already running.
            job.Start();

            return job;
        }

        /// <inheritdoc/>
        public string Name => "Configure virtual machine step";

        /// <inheritdoc/>
        public bool TreatErrorAsWarning => false;
    }
}
