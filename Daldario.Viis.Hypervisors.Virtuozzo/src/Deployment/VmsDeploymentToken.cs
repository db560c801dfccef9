/*
 * Builds the fixed, ordered list of deploy steps that create, upload, start, network-configure,
 * configure and validate a VM on a host. Steps hand results to each other through closures that
 * read another step's property only when called, so each step must run after the step that fills
 * what it reads. Creation and start steps push undo steps onto a stack, so RollbackSteps yields
 * them newest first. FinalizeDeployment disposes the deployment session and removes the registered
 * SSH public key, and DeploymentDetails reads the created VM on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Deployment;

public sealed class VmsDeploymentToken : IDeploymentToken
{
    /// <summary>
    /// A stack so that enumeration returns the last-pushed step first, undoing a VM start before
    /// its creation.
    /// </summary>
    private readonly Stack<IDeployStep> _rollbackSteps = new();
    private readonly Action _deploymentFinalizationAction;
    private readonly Func<DeploymentDetails> _getSuccessDeploymentDetails;

    /// <inheritdoc />
    public IEnumerable<IDeployStep> DeploymentSteps { get; }
    
    /// <inheritdoc />
    public IEnumerable<IDeployStep> RollbackSteps => _rollbackSteps;
    
    /// <inheritdoc />
    public DeploymentDetails DeploymentDetails => _getSuccessDeploymentDetails();

    public VmsDeploymentToken(
        VmsHost hypervisor,
        VmsApiClient vmsClient,
        ISshClientFactory sshClientFactory,
        IComponentLogger parentComponentLogger)
    {
        var logger = parentComponentLogger.CreateChildLogger(GetType());

        // Passed to the creation and start steps so they can register their undo steps.
        void AddRollbackStep(IDeployStep rollbackStep) =>
            _rollbackSteps.Push(rollbackStep);

        var initializeDeploymentSessionStep =
            new InitializeDeploymentSessionStep(vmsClient, sshClientFactory, hypervisor, logger);
        var createVirtualMachineStep = new CreateVirtualMachineStep(vmsClient, AddRollbackStep, hypervisor, logger);

        // Reads ResultingVm at call time rather than now, so steps built here see the VM only once
        // CreateVirtualMachineStep has run.
        VmsVirtualMachine GetSvm() => createVirtualMachineStep.ResultingVm;
        var uploadVirtualMachineStep = new UploadImageStep(
            () => initializeDeploymentSessionStep.DeploymentSession,
            GetSvm);

        var addDevicesStep = new AddDevicesStep(
            vmsClient,
            GetSvm,
            () => uploadVirtualMachineStep.UploadedImagePath,
            logger);

        var startSvmStep = new Hypervisors.Deployment.StartVirtualMachineStep(hypervisor, GetSvm, AddRollbackStep, logger);
        var configureSvmNetworkAddressingStep =
            new ConfigureSvmNetworkAddressingSettingsStep(vmsClient, GetSvm, logger);
        var waitForIpAddressesDetectionStep =
            new Hypervisors.Deployment.WaitForIpAddressesDetectionStep(GetSvm, logger);

        // ToList copies the VM's IPs at the moment the search step asks, which follows the IP
        // detection step.
        IEnumerable<string> GetPotentialIpAddressesForSshAccess() => GetSvm().IPs.ToList();
        // Candidate addresses are probed with default configuration-account settings that do not
        // read deployment settings, unlike validation below.
        var searchForSshSessionIpAddressStep =
            new Hypervisors.Deployment.SearchForSshSessionIpAddressStep(
                GetPotentialIpAddressesForSshAccess,
                _ => SvmConnectionSettings.CreateDefaultForConfigurationAccount(""),
                sshClientFactory,
                logger);

        string GetIpAddressForSshSession() => searchForSshSessionIpAddressStep.SshSessionIpAddress;
        var configureVirtualMachineStep =
            new Hypervisors.Deployment.ConfigureVirtualMachineStep(GetIpAddressForSshSession, sshClientFactory, GetSvm, logger);

        // Validation connects with the password taken from KlConfigPasswordSettings in the
        // deployment settings.
        var validateSvmFunctionalityStep = new ValidateSvmFunctionalityStep(
            sshClientFactory,
            GetSvm,
            deploymentSettings => SvmConnectionSettings.CreateForConfigurationAccount(
                deploymentSettings.GetSettings<KlConfigPasswordSettings>().Password),
            logger);

        // Order is required by the closures above: for example, AddDevicesStep needs the VM and
        // the uploaded image path produced by the two steps before it.
        DeploymentSteps = new IDeployStep[]
        {
            initializeDeploymentSessionStep,
            createVirtualMachineStep,
            uploadVirtualMachineStep,

            addDevicesStep,

            startSvmStep,
            configureSvmNetworkAddressingStep,
            waitForIpAddressesDetectionStep,
            searchForSshSessionIpAddressStep,
            configureVirtualMachineStep,

            validateSvmFunctionalityStep
        };

        _deploymentFinalizationAction = () =>
        {
            // The session may be null if initialization never completed, hence the
            // null-conditional.
            initializeDeploymentSessionStep.DeploymentSession?.Dispose();

            var publicKeyInfoDto = initializeDeploymentSessionStep.PublicKeyInfo;

            if (publicKeyInfoDto != null)
            {
                try
                {
                    // The key is deleted only when initialization recorded it with an Id;
                    // otherwise nothing is removed.
                    if (publicKeyInfoDto.Id != null)
                    {
                        // Blocks on the async call so finalization completes synchronously.
                        vmsClient.DeleteSshPublicKeyAsync(hypervisor.Id, publicKeyInfoDto.Id.Value)
                            .GetResult();
                    }
                }
                catch (Exception e)
                {
                    // A failed key removal is only logged, so it does not interrupt finalization.
                    logger.Warn($"Failed to remove the SSH public key: {e.ToDetailedString()}");
                }
            }
        };

        // Rebuilt on every read of DeploymentDetails; GetSvm runs through
        // ThrowHelper.SuppressExceptions with a null-VM message and the parent logger.
        _getSuccessDeploymentDetails = () =>
            new DeploymentDetails(
                ThrowHelper.SuppressExceptions(
                    GetSvm,
                    $"Created SVM is null",
                    parentComponentLogger)
            );
    }

    public void FinalizeDeployment() => _deploymentFinalizationAction();
}
