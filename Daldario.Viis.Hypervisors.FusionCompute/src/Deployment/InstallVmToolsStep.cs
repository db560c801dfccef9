/*
 * Mounts the guest tools image on a virtual machine, waits until the guest reports a tools
 * version, then unmounts the image again, all as one deploy job. Run queues five jobs that run in
 * order and stop at the first failure. MountTools and UnmountTools store the created task records
 * in fields, and the later wait conditions read those fields. The already-mounted flag makes the
 * step leave a pre-mounted image in place.
 */
using System;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Common.Extensions;
using JobExtensions = Daldario.Viis.Hypervisors.Core.Extensions.JobExtensions;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Deployment;

public class InstallVmToolsStep : IDeployStep
{
    private readonly IComponentLogger _logger;
    private readonly FcApiClient _apiClient;
    /// <summary>
    /// Invoked on every API call rather than once, so each call uses whatever machine the delegate
    /// returns at that moment.
    /// </summary>
    private readonly Func<IVirtualMachine> _getVirtualMachine;

    /// <summary>
    /// Null when mounting threw the already-mounted error; CheckMountingToolsTaskCompleted then
    /// treats mounting as done without querying a task.
    /// </summary>
    private CreatedTaskDto? _mountToolsTaskInfo;
    private CreatedTaskDto? _unmountToolsTaskInfo;
    /// <summary>
    /// Set by MountTools and read by UnmountTools, so an image that was mounted before this step
    /// started is not unmounted by it.
    /// </summary>
    private bool _toolsWasAlreadyMounted = false;

    public string Name => nameof(InstallVmToolsStep);

    public bool TreatErrorAsWarning => false;

    public InstallVmToolsStep(FcApiClient apiClient, Func<IVirtualMachine> getVirtualMachine, IComponentLogger parentComponentLogger)
    {
        _apiClient = apiClient;
        _logger = parentComponentLogger;
        _getVirtualMachine = getVirtualMachine;
    }

    public IJob Run(ISettingsProvider settingsProvider)
    {
        // With continueOnError false, a timeout or exception in one job keeps the later jobs from
        // running, so the unmount jobs run only after installation has been detected.
        return JobQueueProcessor.Start(new Func<IJob>[]
        {
            () => TaskJob.StartNew("Mounting Tools", (token, cancellationToken) => MountTools(), _logger),
            () => WaitForConditionJob.Start("Checking mounting Tools task status",
                CheckMountingToolsTaskCompleted,
                () => new TimeoutException("Tools was not mounted in time.")),
            () => WaitForConditionJob.Start("Checking Tools installation status",
                CheckToolsInstalled,
                () => new TimeoutException("Tools was not installed in time.")),
            () => TaskJob.StartNew("Unmounting Tools", (token, cancellationToken) => UnmountTools(), _logger),
            () => WaitForConditionJob.Start("Checking unmounting Tools task status",
                CheckToolsUnmounted,
                () => new TimeoutException("Tools was not unmounted in time.")),
        }, _logger, continueOnError: false, optionalName: Name);
    }

    private void MountTools()
    {
        try
        {
            _mountToolsTaskInfo = _apiClient.MountToolsAsync(GetVm().Urn).GetResult();
        }
        catch (FcException exception)
        {
            // Only the already-mounted code is absorbed; every other API error is rethrown and
            // fails the mount job.
            if (exception.Code == KnownErrorCodes.ToolsAlreadyMounted)
            {
                _logger.Debug("Tools are already mounted.");
                _toolsWasAlreadyMounted = true;
                return;
            }

            throw;
        }
    }

    private bool CheckMountingToolsTaskCompleted()
    {
        if (_mountToolsTaskInfo is null) return true;

        TaskInfoDto mountToolsTaskStatus = _apiClient.GetTaskAsync(new TaskUrn(_mountToolsTaskInfo.TaskUrn)).GetResult();
        // A task that failed because no tools exist for the guest OS type is only logged; the
        // method still returns false because the status is not "success".
        if (mountToolsTaskStatus.Status == "failed" && mountToolsTaskStatus.Reason == KnownErrorCodes.ToolsIsNotAvaliableForCurrentOSType)
        {
            _logger.Debug("No Tools is available for the OS of this type.");
        }

        // Only the exact status "success" satisfies the condition; any other status returns false.
        return mountToolsTaskStatus.Status == "success";
    }

    private void UnmountTools()
    {
        // Skipping here also leaves _unmountToolsTaskInfo null, so CheckToolsUnmounted returns
        // true at once.
        if (_toolsWasAlreadyMounted) return;

        try
        {
            // An FcException from this call leaves _unmountToolsTaskInfo null whatever its code,
            // so the following check returns true immediately; only the already-unmounted code is
            // logged.
            _unmountToolsTaskInfo = _apiClient.UnmountToolsAsync(GetVm().Urn).GetResult();
        }
        catch (FcException exception)
        {
            if (exception.Code == KnownErrorCodes.ToolsAlreadyUnmounted)
            {
                _logger.Debug("Tools are already unmounted.");
            }
        }
    }

    private bool CheckToolsUnmounted()
    {
        if (_unmountToolsTaskInfo is null) return true;

        VmInfoDto virtualMachine = _apiClient.GetVirtualMachineAsync(GetVm().Urn).GetResult();
        // A ToolInstallStatus of "empty" is taken as the image being detached.
        return virtualMachine.ToolInstallStatus == "empty";
    }

    private bool CheckToolsInstalled()
    {
        VmInfoDto virtualMachine = _apiClient.GetVirtualMachineAsync(GetVm().Urn).GetResult();
        // Installation counts as finished once the VM reports any non-blank ToolsVersion; null,
        // empty and whitespace all keep the condition false.
        return !string.IsNullOrWhiteSpace(virtualMachine.ToolsVersion);
    }

    private FcVirtualMachine GetVm()
    {
        // The `as` cast yields null instead of throwing when the delegate returns another
        // IVirtualMachine type, and callers then fail when they read Urn.
        return (_getVirtualMachine() as FcVirtualMachine)!;
    }
}
