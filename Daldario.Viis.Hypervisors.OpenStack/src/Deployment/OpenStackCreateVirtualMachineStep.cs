/*
 * Provisions an SVM on OpenStack as a chain of five jobs: create a boot volume from the uploaded
 * image, poll until the volume is available, create the configured ports, create a server that
 * boots from that volume on those ports, and poll until the server is active. Later jobs read the
 * volume id, port ids and VM uuid that earlier jobs store in shared variables, so the order of the
 * jobs matters. Each resource registers its own deletion step through the rollback callback right
 * after it is created. The server's user data is a base64 bash script of klconfig commands that
 * set up networking and optional DNS, then stop the Sva service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Unix.Ssh.KlconfigCommands.Commands;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps.Rollback;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.OpenStack.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.SettingsManagement.Extensions;
using Daldario.VIIS.Logging;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack.Deployment
{
	public class OpenStackCreateVirtualMachineStep : IDeployStep
	{
		/// <summary>
		/// Size of the boot volume in GB; every SVM volume is created with this fixed size.
		/// </summary>
		private const int SvmSizeInGb = 30;

		/// <summary>
		/// Called when the volume is created, not in the constructor, so it can return an image
		/// uuid that an earlier step fills in only while deploying.
		/// </summary>
		private readonly Func<string> _getImageUuid;

		private readonly IProjectClient _projectClient;

		private readonly IOpenStackProject _project;

		private readonly IOpenstackSettingsProvider _openStackSettingsProvider;

		/// <summary>
		/// Receives a deletion step for each volume, port and server as soon as it exists, so a
		/// failure later in the chain can still clean up what was made.
		/// </summary>
		private readonly Action<IDeployStep> _registerRollbackStep;

		private readonly IComponentLogger _logger;

		public string Name => "OpenStackCreateVirtualMachineStep";

		public bool TreatErrorAsWarning => false;

		/// <summary>
		/// Null until the create-server job succeeds; the active-status poll and
		/// CreatedVirtualMachine both depend on it.
		/// </summary>
		public string VmUuid { get; private set; }

		public IVirtualMachine CreatedVirtualMachine
		{
			get
			{
				// Before the server exists there is nothing to fetch, so callers get null;
				// afterwards every read queries OpenStack again and wraps a fresh
				// OpenStackVirtualMachine.
				if (VmUuid == null)
				{
					return null;
				}
				return new OpenStackVirtualMachine(_projectClient.GetVmAsync(VmUuid).GetResult(), _projectClient, _logger);
			}
		}

		public OpenStackCreateVirtualMachineStep(Func<string> getImageUuid, IProjectClient projectClient, IOpenStackProject project, IOpenstackSettingsProvider openStackSettingsProvider, Action<IDeployStep> registerRollbackStep, IComponentLogger parentComponentLogger)
		{
			_getImageUuid = getImageUuid;
			_projectClient = projectClient;
			_project = project;
			_openStackSettingsProvider = openStackSettingsProvider;
			_registerRollbackStep = registerRollbackStep;
			_logger = parentComponentLogger.CreateChildLogger(GetType());
		}

		public IJob Run(ISettingsProvider settingsProvider)
		{
			SvmGeneralSettings svmGeneralSettings = settingsProvider.GetSettings<SvmGeneralSettings>();
			OpenStackSvmSettings openStackSvmSettings = settingsProvider.GetSettings<OpenStackSvmSettings>();
			NetworkListSettings networkListSettings = settingsProvider.GetSettings<NetworkListSettings>();
			OpenStackPortsSettings openStackPortsSettings = settingsProvider.GetSettings<OpenStackPortsSettings>();
			// Shared by the job delegates below: job one fills volumeId, job three fills portIds,
			// and job four reads both, which works only because the jobs start one after another.
			string volumeId = null;
			List<string> portIds = new List<string>();
			// Each entry is a factory, so a job reads the shared ids only when the processor
			// starts it, after the previous jobs have run.
			return JobQueueProcessor.Start(new Func<IJob>[5]
			{
				delegate
				{
					return TaskJob.StartNew("Create volume " + svmGeneralSettings.Name, delegate
					{
						VolumeDetails volumeDetails = _projectClient.CreateVolumeAsync(new VolumeDetails
						{
							Name = "Volume for " + svmGeneralSettings.Name,
							ImageRef = _getImageUuid(),
							Size = SvmSizeInGb,
							VolumeType = openStackSvmSettings.VolumeType?.Id,
							AvailabilityZone = openStackSvmSettings.AvailabilityZone?.ZoneName
						}).GetResult();
						volumeId = volumeDetails.Id;
						_registerRollbackStep(new OpenStackDeleteVolumeStep(_projectClient, () => volumeId, _logger));
					}, _logger);
				},
				delegate
				{
					return WaitForConditionJob.Start("Wait for available volume status", delegate
					{
						VolumeDetails volumeDetails = _projectClient.GetVolumeAsync(volumeId).GetResult();
						// Polled every five seconds until CreateVolumeTimeout: status error aborts
						// at once, available ends the wait, and any other status keeps polling;
						// both comparisons ignore case.
						if (string.Equals(volumeDetails.Status, "error", StringComparison.OrdinalIgnoreCase))
						{
							throw new Exception("Failed to create volume for SVM");
						}
						return string.Equals(volumeDetails.Status, "available", StringComparison.OrdinalIgnoreCase);
					}, () => new TimeoutException(), _openStackSettingsProvider.CreateVolumeTimeout, TimeSpan.FromSeconds(5.0));
				},
				delegate
				{
					return TaskJob.StartNew("Create ports for virtual machine " + svmGeneralSettings.Name, delegate
					{
						foreach (Port svmNetworkPortSetting in openStackPortsSettings.SvmNetworkPortSettings)
						{
							// Each port gets its own rollback step; createdPort is declared inside
							// the loop, so each lambda captures that iteration's port.
							Port createdPort = _projectClient.CreatePortAsync(svmNetworkPortSetting).GetResult();
							portIds.Add(createdPort.Id);
							_registerRollbackStep(new OpenStackDeletePortStep(_projectClient, () => createdPort.Id, _logger));
						}
					}, _logger);
				},
				delegate
				{
					return TaskJob.StartNew("Create virtual machine " + svmGeneralSettings.Name, delegate
					{
						VmDetails vmDetails = _projectClient.CreateVirtualMachineAsync(new VmDetails
						{
							Name = svmGeneralSettings.Name,
							AvailabilityZone = openStackSvmSettings.AvailabilityZone?.ZoneName,
							FlavorRef = openStackSvmSettings.Flavor.Id,
							UserData = GetUserData(networkListSettings, settingsProvider.GetSettingsOrDefault<DnsServerSettings>(), _logger),
							Networks = portIds.Select((string x) => new VmNetwork
							{
								PortId = x
							}).ToArray(),
							Metadata = new Metadata
							{
								SvmTitle = KvmDeploymentConstants.BuildSvmTitleUsingVersion(svmGeneralSettings.Version)
							},
							BlockDeviceMappings = new BlockDeviceMapping[1]
							{
								new BlockDeviceMapping
								{
									// The server boots from the volume made in the first job, and
									// DeleteOnTermination lets OpenStack remove that volume along
									// with the server.
									BootIndex = 0,
									Uuid = volumeId,
									SourceType = BlockDeviceSourceType.Volume,
									DestinationType = BlockDeviceDestinationType.Volume,
									DeleteOnTermination = true
								}
							},
							SchedulerHints = new SchedulerHints
							{
								ServerGroup = openStackSvmSettings.ServerGroup?.Id
							}
						}).GetResult();
						VmUuid = vmDetails.Uuid;
						// CreatedVirtualMachine is evaluated here, after VmUuid is set, so the
						// rollback step gets a VM object fetched right after creation.
						_registerRollbackStep(new DeleteVirtualMachineStep(_project, CreatedVirtualMachine));
					}, _logger);
				},
				delegate
				{
					return WaitForConditionJob.Start("Wait for active server status", delegate
					{
						VmDetails vmDetails = _projectClient.GetVmAsync(VmUuid).GetResult();
						// Same pattern as the volume wait, but with a fixed five-minute timeout
						// and a three-second poll interval.
						if (vmDetails.Status == VmStatus.Error)
						{
							throw new Exception("Failed to create SVM");
						}
						return vmDetails.Status == VmStatus.Active;
					}, () => new TimeoutException(), TimeSpan.FromMinutes(5.0), TimeSpan.FromSeconds(3.0));
				}
			}, _logger, continueOnError: false, Name);
		}

		private static string GetUserData(NetworkListSettings networkListSettings, DnsServerSettings dnsServerSettings, IComponentLogger logger)
		{
			// Wraps each command as su klconfig -c "<command>" and joins them with newlines under
			// a bash shebang; for commands A and B the script before encoding is the shebang, a
			// blank line, then su klconfig -c "A" and su klconfig -c "B" on separate lines.
			return Convert.ToBase64String(Encoding.UTF8.GetBytes("#!/bin/bash\n\n" + BuildSvmStartupCommands(networkListSettings, dnsServerSettings, logger).Select((ISshCommand x) => "su klconfig -c \"" + x.ShellCommand + "\"").JoinToString("\n")));
		}

		private static IEnumerable<ISshCommand> BuildSvmStartupCommands(NetworkListSettings networkListSettings, DnsServerSettings dnsServerSettings, IComponentLogger logger)
		{
			IEnumerable<ISshCommand> networkCommands = NetworkCommandsBuilder.BuildNetworkCommands(networkListSettings, logger);
			foreach (ISshCommand networkCommand in networkCommands)
			{
				yield return networkCommand;
			}
			// DNS settings are optional here; when they are null no DNS command is emitted.
			if (dnsServerSettings != null)
			{
				yield return new DnsCommand(dnsServerSettings.ExtractDnsServerSearchList(), logger);
			}
			// Stopping the Sva service is always the last command of the script.
			yield return new ManageServicesCommand(ServiceName.Sva, ServiceAction.Stop, logger);
		}
	}
}
