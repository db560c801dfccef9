/*
 * Assembles the deployment token for a Xen SVM from eight forward steps, three rollback steps, a
 * no-op action from Common.Actions and a details factory. The upload step is created first. Every
 * later forward step, every rollback step and the details factory read the uploaded VM through one
 * shared delegate that returns uploadImageStep.UploadedSvm at the moment it is called, so each
 * sees whatever VM the upload step holds then. A second delegate carries the SSH address found by
 * the search step into the configure step, which is why the search step comes before it in the
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.Xen.DeploySteps;
using XenAPI;
using ILogger = Daldario.VIIS.Logging.IComponentLogger;

namespace Daldario.Viis.Hypervisors.Xen
{
    public static class XenDeploymentStepsProvider
    {
        public static IDeploymentToken CreateDeploymentToken(IHypervisor hypervisor, Session activeSession, 
            ISshClientFactory sshClientFactory, ILogger parentComponentLogger)
        {
            // CreateDeploymentSteps hands out the shared getter through its out parameter, so the
            // rollback steps and the details factory below close over the same upload step as the
            // forward steps.
            var steps = CreateDeploymentSteps(hypervisor, activeSession, out var getUploadedSvm, sshClientFactory, parentComponentLogger);
            var rollBackSteps = CreateRollbackSteps(getUploadedSvm, activeSession, parentComponentLogger);
            // The getter is not called here. It is passed to ThrowHelper.SuppressExceptions with
            // the message "Created SVM is null" only when the token invokes getDetails.
            Func<DeploymentDetails> getDetails = () => new DeploymentDetails(ThrowHelper.SuppressExceptions(getUploadedSvm, "Created SVM is null", parentComponentLogger));
            
            return new DeploymentToken(steps,
                    rollBackSteps,
                    Common.Actions.DoNothing,
                    getDetails);
        }

        private static IEnumerable<IDeployStep> CreateDeploymentSteps(IHypervisor hypervisor, Session activeSession,
            out Func<XenVirtualMachine> getUploadedSvm, ISshClientFactory sshClientFactory, ILogger logger)
        {
            var uploadImageStep = new UploadImageStep(activeSession, logger);
            // The lambda reads UploadedSvm on each call instead of copying its current value, so
            // steps built here before any upload still see the VM the upload step records later.
            getUploadedSvm = () => uploadImageStep.UploadedSvm;

            var configureNetWork = new SetSvmNetworkStep(getUploadedSvm, logger);
            
            var configureNetworkAddressingSettings = new ConfigureSvmNetworkAddressingSettingsStep(getUploadedSvm, 
                activeSession, logger);
            
            var startVirtualMachineStep = new StartVirtualMachineStep(hypervisor, getUploadedSvm, logger);

            var waitForIpAddressesStep = new WaitForIpAddressesDetectionStep(getUploadedSvm, logger);

            // The IP list is re-read from the uploaded VM and copied with ToList each time the
            // step asks for it. The settings delegate ignores its provider argument and always
            // builds the default configuration-account settings.
            var searchingSshIpAddress = new SearchForSshSessionIpAddressStep(
                () => uploadImageStep.UploadedSvm.IPs.ToList(),
                ds => SvmConnectionSettings.CreateDefaultForConfigurationAccount(""),
                sshClientFactory,
                logger);

            // The address delegate reads SshSessionIpAddress only when invoked, so it depends on
            // the search step having already run.
            var configureVirtualMachineStep = new ConfigureVirtualMachineStep(
                () => searchingSshIpAddress.SshSessionIpAddress, 
                sshClientFactory, getUploadedSvm, logger);
            
            // Unlike the search step, validation builds its connection settings from the password
            // in KlConfigPasswordSettings, which it reads from the settings provider at run time.
            var validationSvmStep = new ValidateSvmFunctionalityStep(sshClientFactory, getUploadedSvm, ds =>
                SvmConnectionSettings.CreateForConfigurationAccount(ds.GetSettings<KlConfigPasswordSettings>()
                    .Password), logger);
            
            return new IDeployStep[]
            {
                uploadImageStep,
                configureNetWork,
                configureNetworkAddressingSettings,
                startVirtualMachineStep,
                waitForIpAddressesStep,
                searchingSshIpAddress,
                configureVirtualMachineStep,
                validationSvmStep
            };
        }
        
        /// <summary>
        /// The rollback steps are listed as stop, delete disk, delete VM, and all of them use the
        /// same lazy getter as the forward steps.
        /// </summary>
        private static IEnumerable<IDeployStep> CreateRollbackSteps(Func<XenVirtualMachine> getUploadedSvm,
            Session activeSession, ILogger logger)
        {
            var stopStep = new Deployment.StopVirtualMachineStep(getUploadedSvm, logger);

            var deleteDisk = new DeleteAssociatedVirtualDiskImageStep(getUploadedSvm, activeSession);

            var deleteVm = new DeleteVirtualMachineStep(getUploadedSvm, activeSession);

            return new IDeployStep[] { stopStep, deleteDisk, deleteVm };
        }
    }
}
