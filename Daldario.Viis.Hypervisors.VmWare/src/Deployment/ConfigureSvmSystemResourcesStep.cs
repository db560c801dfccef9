/*
 * Reconfigures a VM for the SVM role: it sets the memory size, puts the VM first in the host's
 * auto-start order, turns off DRS and HA restart for it in the parent cluster, and replaces its
 * network adapters with those from the general SVM settings. Run wraps all of this in one task job
 * that builds the list of job factories and hands it to a job queue processor, forwarding progress
 * and cancellation and rethrowing a failure after logging it. Most jobs reach the VM through the
 * VirtualMachine property, while the adapter jobs call the getter directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.VmWare.Extensions;
using Daldario.VIIS.Logging;
using JetBrains.Annotations;
using VimApi;

#pragma warning disable SA1204

namespace Daldario.Viis.Hypervisors.VmWare.Deployment;

/// <summary>
/// The step to adjust VM settings to preparing image.
/// </summary>
[UsedImplicitly]
public class ConfigureSvmSystemResourcesStep : IDeployStep
{
    /// <summary>
    /// Name given to the auto-start job.
    /// </summary>
    private const string ConfigureImageJobName = "Configure svm settings";

    private readonly Func<VirtualMachine> _getVirtualMachine;

    private readonly IComponentLogger _logger;

    /// <summary>
    /// Backing field passed by reference to CachedValueContext from the VirtualMachine property.
    /// </summary>
    private VirtualMachine _virtualMachine;

    public ConfigureSvmSystemResourcesStep(Func<VirtualMachine> getVirtualMachine, IComponentLogger logger)
    {
        _getVirtualMachine = getVirtualMachine;

        // ReSharper disable once VirtualMemberCallInConstructor
        _logger = logger.CreateChildLogger(GetType());
    }

    public string Name => GetType().Name;

    public bool TreatErrorAsWarning => false;

    public IJob Run(ISettingsProvider settingsProvider)
    {
        // The factories are enumerated inside the task body, so settings are read and the VM is
        // fetched only once the outer task runs, not when Run is called.
        var tasksToRun = TaskJob.StartNew(
            "Configure SVM system resources",
            (progressToken, cancellationToken) =>
            {
                JobQueueProcessor
                    .Start(CreateSvmSystemResourcesConfigurationJobs(settingsProvider).ToReadOnlyCollection(), _logger)
                    .SendProgressTo(progressToken)
                    .HandleCancellationRequestFrom(cancellationToken)
                    .WaitCompletion()
                    .LogAndThrowIfFailed(_logger);
            },
            _logger);
        return tasksToRun;
    }

    /// <summary>
    /// Because this is an iterator, code between the yields runs while the sequence is enumerated.
    /// The adapter manager is fetched and the SVM network list is read while the collection is
    /// built, which is before the adapter jobs are invoked. The adapter Select stays lazy until
    /// SetAdapters consumes it.
    /// </summary>
    private IEnumerable<Func<IJob>> CreateSvmSystemResourcesConfigurationJobs(
        ISettingsProvider settingsProvider)
    {
        yield return () => CreateModifyRandomAccessMemorySizeJob(
            settingsProvider.GetSettings<SvmGeneralSettings>().RandomAccessMemorySize);
        yield return CreateModifyAutoStartSettingsJob;
        yield return DisableDrs;

        var svmNetworksController = _getVirtualMachine.Invoke().NetworkAdaptersManager;
        var svmNetworkAdapters = settingsProvider
            .GetSettings<SvmGeneralSettings>()
            .SvmNetworks
            .Select(svmNetwork => new NetworkAdapter(svmNetwork));

        // Clearing is listed before setting so that the configured adapters are not added on top
        // of the existing ones.
        yield return () => svmNetworksController.ClearAdapters();
        yield return () => svmNetworksController.SetAdapters(svmNetworkAdapters);
    }

    private IJob CreateModifyRandomAccessMemorySizeJob(long randomAccessMemorySize)
    {
        // Size arrives in bytes and is converted to megabytes, the unit of the config spec.
        // memoryMBSpecified must be true for the SOAP proxy to serialize memoryMB; without it, no
        // memory value would be sent.
        var reconfigVmTaskReference = VirtualMachine
            .Host
            .Session
            .Service
            .ReconfigVM_TaskAsync(
                VirtualMachine.ManagedObjectReference,
                new VirtualMachineConfigSpec
                {
                    memoryMB = MemoryUnitConverter
                        .ConvertBytesToMegabytes(randomAccessMemorySize),
                    memoryMBSpecified = true,
                })
            .GetResult();
        var reconfigVmTask = reconfigVmTaskReference
            .AsJob(VirtualMachine.Host.Session);

        return reconfigVmTask;
    }

    private IJob CreateModifyAutoStartSettingsJob()
    {
        // Unlike the other factories, this one starts its job here, and the auto-start change runs
        // on that job's own task; the job is created without a logger.
        var modifyAutoStartSettingsJob = new TaskJob(
            ConfigureImageJobName,
            (progressToken, cancellationToken) => ModifyAutoStartSettings(),
            null);
        modifyAutoStartSettingsJob.Start();
        return modifyAutoStartSettingsJob;
    }

    /// <summary>
    /// Reads the host's current auto-start configuration, puts an entry that powers the SVM on at
    /// the front, and writes back the whole list with start orders renumbered from 1.
    /// </summary>
    private void ModifyAutoStartSettings()
    {
        var virtualMachineReference = VirtualMachine.ManagedObjectReference;
        var host = VirtualMachine.Host;
        var autoStartManagerReference = host.ConfigManager.autoStartManager;
        // This check and the one below turn a missing manager or a missing configuration into an
        // InvalidOperationException before anything on the host is changed.
        if (autoStartManagerReference == null)
        {
            throw new InvalidOperationException("Invalid auto start manager reference");
        }

        var currentHostAutoStartManagerConfig =
            GetHostAutoStartManagerConfig(host.Session, autoStartManagerReference);
        if (currentHostAutoStartManagerConfig == null)
        {
            throw new InvalidOperationException("Can't retrieve host's auto start manager config");
        }

        var svmAutoStartManagerConfig = new[]
        {
            new AutoStartPowerInfo
            {
                key = virtualMachineReference,
                startAction = "powerOn",
                startDelay = -1,
                startOrder = 1,
                stopAction = "systemDefault",
                stopDelay = -1,
                waitForHeartbeat = AutoStartWaitHeartbeatSetting.systemDefault
            }
        };

        // Existing entries are sorted by their old start order and placed after the SVM entry.
        // Example: existing orders 3 and 1 give the list SVM, entry 1, entry 3, which the loop
        // below renumbers to 1, 2 and 3.
        currentHostAutoStartManagerConfig.powerInfo = currentHostAutoStartManagerConfig.powerInfo == null
            ? svmAutoStartManagerConfig
            : svmAutoStartManagerConfig
                .Concat(currentHostAutoStartManagerConfig.powerInfo.OrderBy(powerInfo => powerInfo.startOrder))
                .ToArray();

        // Renumbering makes the orders contiguous and keeps the SVM at 1 whatever values the
        // existing entries held.
        var startOrderNumber = 1;
        foreach (var powerInfo in currentHostAutoStartManagerConfig.powerInfo)
        {
            powerInfo.startOrder = startOrderNumber;
            startOrderNumber++;
        }

        host.Session.Service
            .ReconfigureAutostartAsync(autoStartManagerReference, currentHostAutoStartManagerConfig)
            .GetResult();
    }

    /// <summary>
    /// Queries the config property of the auto-start manager through the property collector. First
    /// throws when the query returns no object, while a null config is passed back for the caller
    /// to reject.
    /// </summary>
    private static HostAutoStartManagerConfig GetHostAutoStartManagerConfig(VCenterSession vCenterSession, ManagedObjectReference autoStartManagerReference)
    {
        var hostAutoStartManagerPropertyCollector = QueryBuilder
            .StartFromRootObject(autoStartManagerReference)
            .SelectPropertyValues(VmWareObjectType.HostAutoStartManager, "config")
            .PerformQueryOn(vCenterSession);

        return hostAutoStartManagerPropertyCollector
            .Select(objectContent => objectContent.GetPropertyValue<HostAutoStartManagerConfig>("config"))
            .First();
    }

    /// <summary>
    /// The spec disables DRS with manual behavior and sets the HA restart priority to disabled with
    /// no isolation response, both keyed to this VM.
    /// </summary>
    private IJob DisableDrs()
    {
        var virtualMachineReference = VirtualMachine.ManagedObjectReference;

        var clusterConfigSpec = new ClusterConfigSpecEx
        {
            drsVmConfigSpec = new[]
            {
                new ClusterDrsVmConfigSpec
                {
                    info = new ClusterDrsVmConfigInfo
                    {
                        enabled = false,
                        behavior = DrsBehavior.manual,
                        key = virtualMachineReference,
                    },
                },
            },
            dasVmConfigSpec = new[]
            {
                new ClusterDasVmConfigSpec
                {
                    info = new ClusterDasVmConfigInfo
                    {
                        dasSettings = new ClusterDasVmSettings
                        {
                            restartPriority = "disabled",
                            isolationResponse = "none",
                        },
                        key = virtualMachineReference,
                    },
                },
            },
        };

        return TaskJob.StartNew(
            "Disable DRS",
            (progressToken, cancellationToken) =>
            {
                try
                {
                    // A host outside a cluster has no cluster policy to change, so the job then
                    // only logs and succeeds.
                    var maybeParentClusterReference = Host.GetParentClusterReference();
                    if (maybeParentClusterReference.HasValue)
                    {
                        _logger.Debug("Setting DRS policy for the SVM on parent cluster..");

                        // Passing true makes vCenter apply the spec as incremental changes to the
                        // existing cluster configuration rather than replacing it.
                        Host.Session
                            .Service
                            .ReconfigureComputeResource_TaskAsync(
                                maybeParentClusterReference.Value,
                                clusterConfigSpec,
                                true)
                            .GetResult()
                            .AsJob(Host.Session)
                            .SendProgressTo(progressToken)
                            .HandleCancellationRequestFrom(cancellationToken)
                            .WaitCompletion()
                            .LogAndThrowIfFailed(_logger);
                    }
                    else
                    {
                        _logger.Debug("Parent cluster is not detected, DRS policy appliance is skipped");
                    }
                }
                catch (VmWareTaskException vmWareTaskException)
                {
                    // A task failure with exactly this message is logged and ignored, so the step
                    // still succeeds where the license does not permit the operation; any other
                    // task error is rethrown.
                    if (vmWareTaskException.Message == "License not available to perform the operation.")
                    {
                        _logger.Debug($"VmWareTaskException: {vmWareTaskException}\nwas ignored");
                    }
                    else
                    {
                        throw;
                    }
                }
            },
            _logger);
    }

    /// <summary>
    /// Resolves the VM through CachedValueContext, using _virtualMachine as the stored value.
    /// </summary>
    private VirtualMachine VirtualMachine => CachedValueContext.GetValue(ref _virtualMachine, _getVirtualMachine);

    private Host Host => VirtualMachine.Host;
}
