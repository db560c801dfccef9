/*
 * Creates the service VM on a Nutanix host in two queued jobs. The first job submits a create-VM
 * task and waits for it; the task's user data is a bash script of klconfig commands. The second
 * job reads that task's result to get the new VM uuid, registers a delete rollback, and attaches
 * the uploaded image disk. The image disk id comes through a delegate, so it is read only when the
 * second job runs, after the upload step has set it. CreatedVirtualMachine stays null until the
 * uuid is known, and each read of it fetches the VM from the API again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Daldario.VIIS.Logging;
using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Unix.Ssh.KlconfigCommands.Commands;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps.Rollback;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Nutanix.Extensions;
using Daldario.Viis.Hypervisors.Nutanix.Interfaces;
using Daldario.Viis.Hypervisors.Nutanix.Models.V20;
using Daldario.Viis.Hypervisors.Nutanix.NutanixVirtualMachineHypervisor;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.SettingsManagement.Extensions;

namespace Daldario.Viis.Hypervisors.Nutanix.Deployment;

public class NutanixCreateVirtualMachineStep : IDeployStep
{
    private readonly IComponentLogger _logger;
    private readonly INutanixApiClient _apiClient;
    private readonly NutanixHost _host;
    private readonly Action<IDeployStep> _registerRollbackStep;
    private readonly Func<string> _getImageVmDiskId;

    /// <summary>
    /// Written only by the second job; while it is null, CreatedVirtualMachine returns null.
    /// </summary>
    private string _createdVmUuid;

    public NutanixCreateVirtualMachineStep(INutanixApiClient apiClient, NutanixHost host, Func<string> getImageVmDiskId, Action<IDeployStep> registerRollbackStep, IComponentLogger parentComponentLogger)
    {
        _apiClient = apiClient;
        _host = host;
        _registerRollbackStep = registerRollbackStep;
        _getImageVmDiskId = getImageVmDiskId;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    public string Name => "NutanixCreateVirtualMachineStep";

    public bool TreatErrorAsWarning => false;

    /// <summary>
    /// Each read blocks on a V2 fetch of the VM and wraps the result in a new NutanixVirtualMachine
    /// that carries the host's networks.
    /// </summary>
    public IVirtualMachine CreatedVirtualMachine => _createdVmUuid == null ? null : new NutanixVirtualMachine(_apiClient, _apiClient.GetVirtualMachineV2Async(_createdVmUuid, true).GetResult(), _host.Networks.Cast<NutanixVirtualNetwork>(), _logger);

    public IJob Run(ISettingsProvider settingsProvider)
    {
        var svmGeneralSettings = settingsProvider.GetSettings<SvmGeneralSettings>();
        // Both lambdas capture this variable: the first job writes the task uuid and the second
        // reads it, so the jobs must keep this order in the queue.
        var createVmTaskUuid = string.Empty;
        return JobQueueProcessor.Start([
            () =>
            {
                // Network settings are read twice here, once for the VM's NICs and once to build
                // the startup script passed as user data.
                var createVmTask = _apiClient.CreateVmV2Async(
                    svmGeneralSettings.Name,
                    svmGeneralSettings.Version,
                    svmGeneralSettings.RandomAccessMemorySize,
                    _host.Id,
                    settingsProvider.GetSettings<NetworkListSettings>(),
                    GetUserData(
                        settingsProvider.GetSettings<NetworkListSettings>(),
                        settingsProvider.GetSettingsOrDefault<DnsServerSettings>(),
                        _logger)).GetResult();
                createVmTaskUuid = createVmTask.TaskUuid;

                // The first job waits for the create task so that the second job can read the
                // task's entity list.
                return createVmTask.AsJob(_apiClient, _logger).LogAndThrowIfFailed(_logger).WaitCompletion();
            },
            () =>
            {
                var getTaskResult = _apiClient.GetTaskV2Async(createVmTaskUuid).GetResult();
                // SingleOrDefault yields null when the list is null or empty and throws when the
                // task reports more than one entity.
                _createdVmUuid = getTaskResult.EntityList?.SingleOrDefault()?.EntityId;
                if (_createdVmUuid == null)
                {
                    _logger.Error("Failed to create vm, failed to get created vm uuid");
                    throw new DiagnosticsException();
                }
                // The rollback is registered before the disk is attached, so a failed attach still
                // leaves a delete step for the new VM; CreatedVirtualMachine is fetched once here
                // for that step.
                _registerRollbackStep(new DeleteVirtualMachineStep(_host, CreatedVirtualMachine));

                // The delegate is evaluated now rather than at construction. The cast requires
                // SvmDisk to be a NutanixVirtualDisk and throws InvalidCastException otherwise.
                var attachVirtualDiskTask = _apiClient.AttachDiskToVmV2Async(_createdVmUuid, _getImageVmDiskId(), ((NutanixVirtualDisk)svmGeneralSettings.SvmDisk).Id).GetResult();
                return attachVirtualDiskTask.AsJob(_apiClient, _logger).LogAndThrowIfFailed(_logger).WaitCompletion();
            }
        ], _logger, false, Name);
    }

    /// <summary>
    /// Each command runs as the klconfig user, one command per line after the bash shebang; for
    /// example, a single command x yields "#!/bin/bash\n\nsu klconfig -c \"x\"".
    /// </summary>
    private static string GetUserData(NetworkListSettings networkListSettings, DnsServerSettings dnsServerSettings, IComponentLogger logger)
    {
        var commands = BuildSvmStartupCommands(networkListSettings, dnsServerSettings, logger)
            .Select(x => "su klconfig -c \"" + x.ShellCommand + "\"")
            .JoinToString("\n");
        return "#!/bin/bash\n\n" + commands;
    }

    /// <summary>
    /// Yields network commands first, then a DNS command only when DNS settings are present, and
    /// always ends with a restart of the administrative interface service.
    /// </summary>
    private static IEnumerable<ISshCommand> BuildSvmStartupCommands(NetworkListSettings networkListSettings, DnsServerSettings dnsServerSettings, IComponentLogger logger)
    {
        var networkCommands = NetworkCommandsBuilder.BuildNetworkCommands(networkListSettings, logger);
        foreach (var networkCommand in networkCommands)
            yield return networkCommand;

        if (dnsServerSettings != null)
            yield return new DnsCommand(dnsServerSettings.ExtractDnsServerSearchList(), logger);

        yield return new ManageServicesCommand(ServiceName.AdministrativeInterface, ServiceAction.Restart, logger);
    }
}
