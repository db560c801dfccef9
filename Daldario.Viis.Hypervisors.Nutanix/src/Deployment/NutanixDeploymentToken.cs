/*
 * Builds the Nutanix deployment pipeline and holds its rollback steps. Each step is created here,
 * and later steps are wired to earlier ones through delegates that read their results only when
 * the later steps run. Steps push rollback steps through a shared callback as they create
 * resources. The steps run in a fixed order: upload the image, create the VM, start it, wait for
 * IPs, find an SSH address, configure, validate, and delete the image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Nutanix.Interfaces;
using Daldario.Viis.Hypervisors.Nutanix.NutanixVirtualMachineHypervisor;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Nutanix.Deployment;

public sealed class NutanixDeploymentToken : IDeploymentToken
{
    /// <summary>
    /// RollbackSteps enumerates this stack newest first. For example, after upload and create have
    /// run, the VM delete step comes before the image delete step.
    /// </summary>
    private readonly Stack<IDeployStep> _rollbackSteps;
    private readonly Func<DeploymentDetails> _getSuccessDeploymentDetails;

    public IEnumerable<IDeployStep> DeploymentSteps { get; }

    public IEnumerable<IDeployStep> RollbackSteps => _rollbackSteps;

    public DeploymentDetails DeploymentDetails => _getSuccessDeploymentDetails();

    public NutanixDeploymentToken(
        NutanixHost host,
        INutanixApiClient apiClient,
        ISshClientFactory sshClientFactory,
        IComponentLogger parentComponentLogger)
    {
        var logger = parentComponentLogger.CreateChildLogger(GetType());
        _rollbackSteps = [];
        var registerRollbackStep = (IDeployStep rollbackStep) => _rollbackSteps.Push(rollbackStep);

        var uploadVirtualMachineStep = new NutanixUploadImageStep(apiClient, registerRollbackStep, logger);

        // The lambda defers reading ImageVmDiskId until the create step's second job runs.
        var createVirtualMachineStep = new NutanixCreateVirtualMachineStep(apiClient, host, () => uploadVirtualMachineStep.ImageVmDiskId, registerRollbackStep, logger);
        var getSvm = () => createVirtualMachineStep.CreatedVirtualMachine;

        var startVirtualMachineStep = new StartVirtualMachineStep(host, getSvm, registerRollbackStep, logger);

        var deleteImageStep = new NutanixDeleteImageStep(apiClient, () => uploadVirtualMachineStep.ImageUuid, logger);
        var waitForIpAddressesDetectionStep = new WaitForIpAddressesDetectionStep(getSvm, logger);

        var searchForSshSessionIpAddressStep =
            new SearchForSshSessionIpAddressStep(() => createVirtualMachineStep.CreatedVirtualMachine?.IPs.ToArray(),
                _ => SvmConnectionSettings.CreateDefaultForConfigurationAccount(""), sshClientFactory, logger);
        
        var configureVirtualMachineStep = new ConfigureVirtualMachineStep(() => searchForSshSessionIpAddressStep.SshSessionIpAddress, sshClientFactory, getSvm, logger);
        // Validation connects with the password from KlConfigPasswordSettings, unlike the IP
        // search step above.
        var validateSvmFunctionalityStep = new ValidateSvmFunctionalityStep(sshClientFactory, getSvm, deploymentSettings => SvmConnectionSettings.CreateForConfigurationAccount(deploymentSettings.GetSettings<KlConfigPasswordSettings>().Password), logger);

        // The image is deleted only after validation succeeds. If an earlier step fails, the image
        // delete is left to the rollback that the upload step registered.
        DeploymentSteps = new IDeployStep[]
        {
            uploadVirtualMachineStep,
            createVirtualMachineStep,
            startVirtualMachineStep,
            waitForIpAddressesDetectionStep,
            searchForSshSessionIpAddressStep,
            configureVirtualMachineStep,
            validateSvmFunctionalityStep,
            deleteImageStep
        };

        // Evaluated on every DeploymentDetails read, and each read fetches the VM again through
        // CreatedVirtualMachine.
        _getSuccessDeploymentDetails = () => new DeploymentDetails(ThrowHelper.SuppressExceptions(getSvm, "Created SVM is null", parentComponentLogger));
    }

    public void FinalizeDeployment()
    {
    }
}
