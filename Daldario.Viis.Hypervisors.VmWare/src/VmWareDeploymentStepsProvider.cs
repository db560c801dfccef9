/*
 * Assembles the deployment token for an SVM on a vCenter host: an ordered list of deploy steps, a
 * stop-then-delete rollback list, a no-op action and a lazy factory for deployment details. The
 * steps share results through closures rather than arguments. Later steps read the created VM, the
 * lease info and the package from the create step, and the configuration step reads the IP address
 * found by the SSH search step, so these getters only return meaningful values after the earlier
 * steps have run. The getSvm delegate produced by the deploy list feeds the rollback steps and the
 * details factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.VmWare.Deployment;
using Daldario.VIIS.Logging;
using VimApi;

namespace Daldario.Viis.Hypervisors.VmWare
{
    public static class VmWareDeploymentStepsProvider
    {
        public static IDeploymentToken CreateDeploymentToken(Host host,
                                                             ISshClientFactory sshClientFactory,
                                                             IConfigDataProvider configDataProvider,
                                                             IComponentLogger parentComponentLogger)
        {
            var deploySteps = CreateDeploymentSteps(host,
                                                    out var getUploadedSvm,
                                                    sshClientFactory,
                                                    configDataProvider,
                                                    parentComponentLogger);

            var rollbackSteps = CreateRollbackSteps(host.Session,
                                                    getUploadedSvm,
                                                    parentComponentLogger);

            // The details factory calls getUploadedSvm only when invoked, through
            // ThrowHelper.SuppressExceptions with the logger, so it sees whatever VM the create
            // step holds at that moment.
            return new DeploymentToken(deploySteps,
                                       rollbackSteps,
                                       Actions.DoNothing,
                                       () => new DeploymentDetails(ThrowHelper.SuppressExceptions(getUploadedSvm, "Created SVM is null", parentComponentLogger)));
        }

        /// <summary>
        /// Rollback stops the VM before deleting it. Both steps resolve the VM through getSvm when
        /// they execute, not when they are built.
        /// </summary>
        private static IEnumerable<IDeployStep> CreateRollbackSteps(VCenterSession vCenterSession,
                                                                    Func<VirtualMachine> getSvm,
                                                                    IComponentLogger logger)
        {
            var stopVirtualMachine = new StopVirtualMachineStep(getSvm, logger);
            var deleteVirtualMachine = new DeleteVirtualMachineStep(() => vCenterSession, getSvm, logger);

            return new IDeployStep[] { stopVirtualMachine, deleteVirtualMachine };
        }

        /// <summary>
        /// getSvm is assigned before return and reads CreatedVirtualMachine at call time, so it
        /// stays valid for steps that run long after this method returns.
        /// </summary>
        private static IEnumerable<IDeployStep> CreateDeploymentSteps(Host host,
                                                                      out Func<VirtualMachine> getSvm,
                                                                      ISshClientFactory sshClientFactory,
                                                                      IConfigDataProvider configDataProvider,
                                                                      IComponentLogger logger)
        {
            var createVirtualMachineStep = new CreateVirtualMachineStep(() => host, logger);
            // The upload step reads the lease info and the package from the create step lazily, so
            // it must follow that step in the list.
            var uploadSvmStep = new UploadImageStep(() => host.Session,
                                                    () => host,
                                                    () => createVirtualMachineStep.HttpNfcLeaseInfo,
                                                    () => createVirtualMachineStep.LeasedOvaPackage,
                                                    configDataProvider,
                                                    logger);

            getSvm = () => createVirtualMachineStep.CreatedVirtualMachine;

            var configureSsmSystemResourcesStep = new ConfigureSvmSystemResourcesStep(getSvm, logger);
            var configureSvmNetworkAddressingSettingsStep = new ConfigureSvmNetworkAddressingSettingsStep(getSvm);
            var startVirtualMachineStep = new StartVirtualMachineStep(host, getSvm, logger);
            var waitForIpAddressDuration = new WaitForIpAddressesDetectionStep(getSvm, logger);
            // This reads the created VM's IPs, which are empty unless the VM is On, so it is
            // placed after the start step and the IP-detection wait.
            var searchForSshSessionIpAddressStep =
                new SearchForSshSessionIpAddressStep(() => createVirtualMachineStep.CreatedVirtualMachine.IPs.ToList(),
                                                     settings => SvmConnectionSettings.CreateDefaultForConfigurationAccount(""),
                                                     sshClientFactory,
                                                     logger);
            // The configuration step gets the SSH address from the search step only when it runs,
            // so the search step must come first.
            var configureSvmSettingsStep = new ConfigureVirtualMachineStep(() => searchForSshSessionIpAddressStep.SshSessionIpAddress,
                                                                           sshClientFactory,
                                                                           getSvm,
                                                                           logger);
            // After configuration the VM is stopped and started again with separate step
            // instances, before validation.
            var virtualMachineStopStep = new StopVirtualMachineStep(getSvm, logger);
            var virtualMachineStartStep = new StartVirtualMachineStep(host, getSvm, logger);
            // Validation connects with the configuration account's password taken from the
            // deployment settings, whereas the search step uses default connection settings.
            var validateSvmFunctionalityStep =
                new ValidateSvmFunctionalityStep(sshClientFactory,
                                                 getSvm,
                                                 deploymentSettings =>
                                                             SvmConnectionSettings.CreateForConfigurationAccount(deploymentSettings.GetSettings<KlConfigPasswordSettings>()
                                                                                                                                   .Password),
                                                 logger);

            // The order of this array matches the dependencies of the closures above, and
            // reordering it would make a step read values that are not yet set.
            return new IDeployStep[]
                   {
                       createVirtualMachineStep,
                       uploadSvmStep,
                       configureSsmSystemResourcesStep,
                       configureSvmNetworkAddressingSettingsStep,
                       startVirtualMachineStep,
                       waitForIpAddressDuration,
                       searchForSshSessionIpAddressStep,
                       configureSvmSettingsStep,
                       virtualMachineStopStep,
                       virtualMachineStartStep,
                       validateSvmFunctionalityStep
                   };
        }
    }
}
