/*
 * Assembles the eight OpenStack SVM deployment steps and the rollback stack they share. Steps are
 * linked through lambdas that read another step's result when they run: the image uuid from the
 * upload step, the VM from the create step and the SSH address from the search step, so each
 * consumer must run after its producer. Every step that creates a resource pushes its own undo
 * step onto the stack through one callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.OpenStack.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using OpenstackClient.Interfaces;

namespace Daldario.Viis.Hypervisors.OpenStack.Deployment
{
	public sealed class OpenStackDeploymentToken : IDeploymentToken
	{
		/// <summary>
		/// Enumerating a Stack yields the most recently pushed step first, so RollbackSteps lists
		/// undo steps in reverse order of creation, for example the server before its ports and
		/// volume.
		/// </summary>
		private readonly Stack<IDeployStep> _rollbackSteps;

		private readonly Func<DeploymentDetails> _getSuccessDeploymentDetails;

		public IEnumerable<IDeployStep> DeploymentSteps { get; }

		public IEnumerable<IDeployStep> RollbackSteps => _rollbackSteps;

		public DeploymentDetails DeploymentDetails => _getSuccessDeploymentDetails();

		public OpenStackDeploymentToken(OpenStackProject project, IProjectClient projectClient, OpenStackImageUploadManager openStackImageUploadManager, IOpenstackSettingsProvider openStackSettingsProvider, ISshClientFactory sshClientFactory, IComponentLogger parentComponentLogger)
		{
			IComponentLogger logger = parentComponentLogger.CreateChildLogger(GetType());
			_rollbackSteps = new Stack<IDeployStep>();
			Action<IDeployStep> registerRollbackStep = delegate(IDeployStep rollbackStep)
			{
				_rollbackSteps.Push(rollbackStep);
			};
			OpenStackUploadImageStep uploadVirtualMachineStep = new OpenStackUploadImageStep(projectClient, registerRollbackStep, openStackImageUploadManager, logger);
			OpenStackCreateVirtualMachineStep createVirtualMachineStep = new OpenStackCreateVirtualMachineStep(() => uploadVirtualMachineStep.ImageUuid, projectClient, project, openStackSettingsProvider, registerRollbackStep, logger);
			// Shared VM accessor; each call goes through CreatedVirtualMachine, so it returns null
			// until the create step has set VmUuid.
			Func<IVirtualMachine> getSvm = () => createVirtualMachineStep.CreatedVirtualMachine;
			Daldario.Viis.Hypervisors.Deployment.StartVirtualMachineStep startVirtualMachineStep = new Daldario.Viis.Hypervisors.Deployment.StartVirtualMachineStep(project, getSvm, registerRollbackStep, logger);
			OpenStackDeleteImageStep deleteImageStep = new OpenStackDeleteImageStep(projectClient, openStackImageUploadManager);
			Daldario.Viis.Hypervisors.Deployment.WaitForIpAddressesDetectionStep waitForIpAddressesDetectionStep = new Daldario.Viis.Hypervisors.Deployment.WaitForIpAddressesDetectionStep(getSvm, logger);
			// IP candidates come from the created VM, and the null-conditional yields null before
			// the VM exists; the search connects with the default configuration-account settings.
			SearchForSshSessionIpAddressStep searchForSshSessionIpAddressStep = new SearchForSshSessionIpAddressStep(() => createVirtualMachineStep.CreatedVirtualMachine?.IPs.ToArray(), (ISettingsProvider d) => SvmConnectionSettings.CreateDefaultForConfigurationAccount(""), sshClientFactory, logger);
			Daldario.Viis.Hypervisors.Deployment.ConfigureVirtualMachineStep configureVirtualMachineStep = new Daldario.Viis.Hypervisors.Deployment.ConfigureVirtualMachineStep(() => searchForSshSessionIpAddressStep.SshSessionIpAddress, sshClientFactory, getSvm, logger);
			// Validation logs in with the klconfig password from the deployment settings, unlike
			// the default settings used by the search step.
			Daldario.Viis.Hypervisors.Deployment.ValidateSvmFunctionalityStep validateSvmFunctionalityStep = new Daldario.Viis.Hypervisors.Deployment.ValidateSvmFunctionalityStep(sshClientFactory, getSvm, (ISettingsProvider deploymentSettings) => SvmConnectionSettings.CreateForConfigurationAccount(deploymentSettings.GetSettings<KlConfigPasswordSettings>().Password), logger);
			// Execution order; the image is deleted only at the end, after the volume built from
			// it has served the validated SVM.
			DeploymentSteps = new IDeployStep[8] { uploadVirtualMachineStep, createVirtualMachineStep, startVirtualMachineStep, waitForIpAddressesDetectionStep, searchForSshSessionIpAddressStep, configureVirtualMachineStep, validateSvmFunctionalityStep, deleteImageStep };
			// Evaluated on each read of DeploymentDetails; getSvm runs under
			// ThrowHelper.SuppressExceptions with the message "Created SVM is null".
			_getSuccessDeploymentDetails = () => new DeploymentDetails(ThrowHelper.SuppressExceptions(getSvm, "Created SVM is null", logger));
		}

		public void FinalizeDeployment()
		{
		}
	}
}
