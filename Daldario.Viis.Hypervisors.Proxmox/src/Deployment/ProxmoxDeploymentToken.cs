/*
 * Builds the ordered steps that deploy a secure virtual machine on Proxmox. The steps open a
 * deployment session, create the VM, upload and decompress its image, set network addressing and
 * start it. They then wait for IP addresses, find an address that accepts SSH, configure the VM
 * and validate it. Steps don't receive each other's outputs directly; each gets lambdas that read
 * a property of an earlier step when called, so those values mean something only after that
 * earlier step has run. Steps that create or start the VM push their undo steps onto a shared
 * stack.
 */
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.Proxmox.Deployment.Rollback;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using IDeploymentToken = Daldario.Viis.Hypervisors.Core.IDeploymentToken;

namespace Daldario.Viis.Hypervisors.Proxmox.Deployment
{
    public class ProxmoxDeploymentToken : IDeploymentToken
    {
        public IEnumerable<IDeployStep> DeploymentSteps { get; }

        public IEnumerable<IDeployStep> RollbackSteps => _rollbackSteps;

        public DeploymentDetails DeploymentDetails => _getSuccessDeploymentDetails();

        /// <summary>
        /// A stack, so rollback steps come out in reverse order of pushing and the latest action is
        /// undone first.
        /// </summary>
        private readonly Stack<IDeployStep> _rollbackSteps;
        private readonly Action _deploymentFinalizationAction;
        private readonly Func<DeploymentDetails> _getSuccessDeploymentDetails;

        public ProxmoxDeploymentToken(
            KvmHypervisorBase hypervisor,
            Func<IProxmoxApiClient> getProxmoxClient,
            Func<ScriptsExecutionSessionBase> getScriptsExecutionSession,
            ISshClientFactory sshClientFactory,
            IComponentLogger parentComponentLogger)
        {
            var logger = parentComponentLogger.CreateChildLogger(GetType());
            _rollbackSteps = new Stack<IDeployStep>();

            // Given to the create and start steps so each can register its own undo step on the
            // shared stack.
            void AddRollbackStep(IDeployStep rollbackStep) => _rollbackSteps.Push(rollbackStep);

            var initializeDeploymentSessionStep =
                new InitializeDeploymentSessionStep(getScriptsExecutionSession, logger);

            var createVirtualMachineStep = new CreateVirtualMachineStep(getProxmoxClient, AddRollbackStep, logger);
            // Read each time it is called, so it reflects the create step's VM only once that step
            // has run.
            ProxmoxVirtualMachine GetSvm() => createVirtualMachineStep.SecureVirtualMachine;

            var uploadVirtualMachineStep =
                new UploadImageStep(() => initializeDeploymentSessionStep.DeploymentSession, logger);

            var decompressVirtualMachineStep = new DecompressSvmImageStep(
                () => uploadVirtualMachineStep.UploadedImagePath, GetSvm,
                () => initializeDeploymentSessionStep.DeploymentSession,
                logger);

            var configureSvmNetworkAddressingSettingsStep = new ConfigureSvmNetworkAddressingSettingsStep(
                GetSvm, () => decompressVirtualMachineStep.DecompressedImageFilePath,
                () => initializeDeploymentSessionStep.DeploymentSession,
                getScriptsExecutionSession, logger);

            var startVirtualMachineStep =
                new StartVirtualMachineStep(hypervisor, GetSvm, AddRollbackStep, logger);

            var waitForIpAddressesDetectionStep = new WaitForIpAddressesDetectionStep(GetSvm, logger);

            // The address list is read from the created VM when this step runs, after the wait
            // step. Connection settings for the probe ignore the deployment settings and use the
            // default configuration account.
            var searchForSshSessionIpAddressStep = new SearchForSshSessionIpAddressStep(
                () => createVirtualMachineStep.SecureVirtualMachine.IPs.ToList(),
                settings => SvmConnectionSettings.CreateDefaultForConfigurationAccount(""),
                sshClientFactory, logger);

            var configureVirtualMachineStep = new ConfigureVirtualMachineStep(
                () => searchForSshSessionIpAddressStep.SshSessionIpAddress,
                sshClientFactory,
                GetSvm,
                logger);

            // Unlike the other steps, this one gets the parent logger, and it builds connection
            // settings from the configuration password in the deployment settings.
            var validateSvmFunctionalityStep =
                new ValidateSvmFunctionalityStep(sshClientFactory, GetSvm,
                    deploymentSettings =>
                        SvmConnectionSettings
                            .CreateForConfigurationAccount(deploymentSettings.GetSettings<KlConfigPasswordSettings>()
                                .Password),
                    parentComponentLogger);

            // Order matters: each step reads values produced by the steps before it through the
            // lambdas above.
            DeploymentSteps = new IDeployStep[]
            {
                initializeDeploymentSessionStep,
                createVirtualMachineStep,
                uploadVirtualMachineStep,
                decompressVirtualMachineStep,
                configureSvmNetworkAddressingSettingsStep,
                startVirtualMachineStep,
                waitForIpAddressesDetectionStep,
                searchForSshSessionIpAddressStep,
                configureVirtualMachineStep,
                validateSvmFunctionalityStep
            };

            // Null-conditional, because the session is unset if the initialize step never produced
            // one.
            _deploymentFinalizationAction = () => initializeDeploymentSessionStep.DeploymentSession?.Dispose();

            // Rebuilt on each read of DeploymentDetails from the create step's VM, with the lookup
            // wrapped in ThrowHelper.SuppressExceptions.
            _getSuccessDeploymentDetails =
                () => new DeploymentDetails(
                    ThrowHelper.SuppressExceptions(() => GetSvm(), "Created SVM is null", logger));
        }

        public void FinalizeDeployment() => _deploymentFinalizationAction();
    }
}
