/*
 * Assembles the ordered step pipeline that deploys a VM to a host and tracks what must be undone
 * if deployment fails. The steps are wired through closures, so each later step reads the results
 * of earlier steps only when it runs. This means DeploymentSteps must execute in array order. The
 * create, upload and start steps get the OnStepCompleted callback and push their rollback steps
 * onto a shared stack. DeploymentDetails is computed each time it is read.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration;

namespace Daldario.Viis.Hypervisors.FusionCompute.Deployment
{
    public sealed class FcDeploymentToken : IDeploymentToken
    {
        public IEnumerable<IDeployStep> DeploymentSteps { get; }

        /// <summary>
        /// A stack, so RollbackSteps yields the most recently pushed rollback step first, undoing
        /// work in reverse order of completion.
        /// </summary>
        private readonly Stack<IDeployStep> _rollbackSteps = new();

        public IEnumerable<IDeployStep> RollbackSteps => _rollbackSteps;

        private readonly Func<DeploymentDetails> _getSuccessDeploymentDetails;

        /// <summary>
        /// Invokes the stored delegate on every access, so it reflects the VM the upload step holds
        /// at that moment, not at construction.
        /// </summary>
        public DeploymentDetails DeploymentDetails => _getSuccessDeploymentDetails.Invoke();

        public FcDeploymentToken(
            FcHost host,
            FcApiClient apiClient,
            ISshClientFactory sshClientFactory,
            IConfigDataProvider configDataProvider,
            IComponentLogger parentComponentLogger)
        {
            var logger = parentComponentLogger.CreateChildLogger(GetType());

            // Only steps given this callback contribute rollback steps; install tools, IP
            // detection, SSH search, configure and validate register none.
            void OnStepCompleted(IDeployStep rollbackStep) => _rollbackSteps.Push(rollbackStep);

            var createVirtualMachineStep = new CreateVirtualMachineStep(apiClient, host, OnStepCompleted, logger);

            var uploadVirtualMachineStep = new UploadImageStep(
                apiClient,
                host,
                () => createVirtualMachineStep.ImportVmResult,
                OnStepCompleted,
                configDataProvider,
                logger);

            // A getter rather than a value, because ResultingVm does not exist until the upload
            // step has run.
            Func<FcVirtualMachine> getSvm = () => uploadVirtualMachineStep.ResultingVm;

            var startVirtualMachineStep = new StartVirtualMachineStep(host, getSvm, OnStepCompleted, logger);
            var installVmToolsStep = new InstallVmToolsStep(apiClient, getSvm, logger);
            var waitForIpAddressesDetectionStep = new WaitForIpAddressesDetectionStep(getSvm, logger);
            
            // The IP list is read when this step executes; the connection-settings factory ignores
            // its argument and always builds the same default settings.
            var searchForSshSessionIpAddressStep = new SearchForSshSessionIpAddressStep(
                () => uploadVirtualMachineStep.ResultingVm.IPs.ToArray(),
                _ => SvmConnectionSettings.CreateDefaultForConfigurationAccount(""),
                sshClientFactory,
                logger);

            var configureVirtualMachineStep = new ConfigureVirtualMachineStep(
                () => searchForSshSessionIpAddressStep.SshSessionIpAddress,
                sshClientFactory,
                getSvm,
                logger);
            
            // The password comes from the deployment settings passed in at run time, not from
            // anything captured here.
            var validateSvmFunctionalityStep = new ValidateSvmFunctionalityStep(
                sshClientFactory,
                getSvm,
                deploymentSettings => SvmConnectionSettings.CreateForConfigurationAccount(
                    deploymentSettings.GetSettings<KlConfigPasswordSettings>().Password),
                logger);

            // This order is required: each closure above reads a result produced by an earlier
            // entry.
            DeploymentSteps = new IDeployStep[]
            {
                createVirtualMachineStep,
                uploadVirtualMachineStep,
                startVirtualMachineStep,
                installVmToolsStep,
                waitForIpAddressesDetectionStep,
                searchForSshSessionIpAddressStep,
                configureVirtualMachineStep,
                validateSvmFunctionalityStep,
            };

            // getSvm is wrapped in ThrowHelper.SuppressExceptions together with a null-VM message
            // and the token's logger.
            _getSuccessDeploymentDetails = () => new DeploymentDetails(
                ThrowHelper.SuppressExceptions(getSvm, "Created SVM is null", logger));
        }

        /// <summary>
        /// Intentionally empty; this token has no work to do after the steps complete.
        /// </summary>
        public void FinalizeDeployment()
        {
        }
    }
}
