/*
 * Builds the ordered list of Libvirt SVM deployment steps and wires them together. Each step
 * receives lambdas that read properties of earlier steps: the session, the uploaded path, the
 * decompressed path, the domain XML path, the created VM and the SSH address. These values are
 * resolved only when a step runs, so the array order must keep producers before consumers. Steps
 * that create resources push undo steps onto a shared stack, and FinalizeDeployment disposes the
 * deployment session.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;

namespace Daldario.Viis.Hypervisors.Libvirt.Deployment;

public class LibvirtDeploymentToken : IDeploymentToken
{
    public DeploymentDetails DeploymentDetails => _getSuccessDeploymentDetails();
    public IEnumerable<IDeployStep> DeploymentSteps { get; }
    public IEnumerable<IDeployStep> RollbackSteps => _rollbackSteps;

    /// <summary>
    /// A stack, so enumeration returns rollback steps newest first and resources are undone in
    /// reverse order of creation.
    /// </summary>
    private readonly Stack<IDeployStep> _rollbackSteps;

    private readonly Action _deploymentFinalizationAction;
    private readonly Func<DeploymentDetails> _getSuccessDeploymentDetails;


    public LibvirtDeploymentToken(KvmHypervisorBase hypervisor, ScriptsExecutionSessionBase scriptsExecutionSession, ISshClientFactory sshClientFactory, IComponentLogger parentComponentLogger)
    {
        var logger = parentComponentLogger.CreateChildLogger(GetType());

        _rollbackSteps = new Stack<IDeployStep>();
        // Accepts any IDeployStep, so it converts to the narrower Action<DeleteSvmImageStep>
        // parameter that DecompressSvmImageStep expects.
        void RegisterRollbackStep(IDeployStep rollbackStep) => _rollbackSteps.Push(rollbackStep);

        var initializeDeploymentSessionStep = new InitializeDeploymentSessionStep(scriptsExecutionSession, logger);
        var uploadImageStep = new UploadImageStep(() => initializeDeploymentSessionStep.DeploymentSession!, logger);
        var decompressImageStep = new DecompressSvmImageStep(() => uploadImageStep.UploadedImagePath!, () => initializeDeploymentSessionStep.DeploymentSession!, RegisterRollbackStep, logger);
        var setupKvmGuestEnvironmentOnSvmStep = new SetupKvmGuestEnvironmentOnSvmStep(() => decompressImageStep.DecompressedImageFilePath!, () => hypervisor.HostIpAddresses, () => initializeDeploymentSessionStep.DeploymentSession!, logger);
        var prepareXmlDeclarationForSvmDomainStep = new PrepareXmlDeclarationForSvmDomainStep(() => decompressImageStep.DecompressedImageFilePath!, () => initializeDeploymentSessionStep.DeploymentSession!, logger);
        var defineSvmDomainStep = new DefineSvmDomainStep(scriptsExecutionSession, () => prepareXmlDeclarationForSvmDomainStep.SvmDomainDeclarationXmlPath!, () => initializeDeploymentSessionStep.DeploymentSession!, RegisterRollbackStep, logger);

        // Reads the property on every call, so it returns null until DefineSvmDomainStep has run.
        LibvirtVirtualMachine? getSvm() => defineSvmDomainStep.SecureVirtualMachine;

        var configureSvmNetworkAddressingSettingsStep = new ConfigureSvmNetworkAddressingSettingsStep(getSvm, () => decompressImageStep.DecompressedImageFilePath!, () => initializeDeploymentSessionStep.DeploymentSession!,
            () => scriptsExecutionSession, logger);
        var startVirtualMachineStep = new StartVirtualMachineStep(hypervisor, getSvm, RegisterRollbackStep, logger);
        var waitForIpAddressesDetectionStep = new WaitForIpAddressesDetectionStep(getSvm, logger);
        // The credential factory ignores the deployment settings it is given.
        var searchForSshSessionIpAddressStep = new SearchForSshSessionIpAddressStep(() => defineSvmDomainStep.SecureVirtualMachine!.IPs.ToList(), deploymentSettings => SvmConnectionSettings.CreateDefaultForConfigurationAccount(""), sshClientFactory, parentComponentLogger);
        var configureVirtualMachineStep = new ConfigureVirtualMachineStep(() => searchForSshSessionIpAddressStep.SshSessionIpAddress!, sshClientFactory, getSvm, logger);
        // Unlike the search step, validation builds its credentials from the configured
        // KlConfigPasswordSettings password.
        var validateSvmFunctionalityStep = new ValidateSvmFunctionalityStep(sshClientFactory, getSvm, deploymentSettings => SvmConnectionSettings.CreateForConfigurationAccount(deploymentSettings.GetSettings<KlConfigPasswordSettings>().Password), parentComponentLogger);

        // Order matters: if a step is moved ahead of the step whose property it reads, its lambda
        // returns null.
        DeploymentSteps = new IDeployStep[]
        {
            initializeDeploymentSessionStep,
            uploadImageStep,
            decompressImageStep,
            setupKvmGuestEnvironmentOnSvmStep,
            prepareXmlDeclarationForSvmDomainStep,
            defineSvmDomainStep,
            configureSvmNetworkAddressingSettingsStep,
            startVirtualMachineStep,
            waitForIpAddressesDetectionStep,
            searchForSshSessionIpAddressStep,
            configureVirtualMachineStep,
            validateSvmFunctionalityStep
        };

        // The null-conditional skips disposal when session initialization never ran or did not
        // produce a session.
        _deploymentFinalizationAction = () => initializeDeploymentSessionStep.DeploymentSession?.Dispose();
        // The VM is read lazily, at the time DeploymentDetails is accessed after the steps have
        // run.
        _getSuccessDeploymentDetails = () => new DeploymentDetails(ThrowHelper.SuppressExceptions(getSvm, "Created SVM is null", logger)!);
    }

    public void FinalizeDeployment()
    {
        _deploymentFinalizationAction();
    }
}
