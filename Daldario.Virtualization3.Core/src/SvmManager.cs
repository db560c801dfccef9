/*
 * Starts deploy, configure and delete tasks for SVM scenarios through the task manager, and
 * registers the blueprint types those tasks use. Initialize succeeds only once the task manager is
 * initialized. Each scenario method then takes the write lock, checks the initialized flag and
 * validates the scenario through DeploymentParameterValidator. It then starts one multiple-svm
 * task chosen by the first config's location type and returns that task's TaskInfo. Stop only
 * clears the flag. The extension class below sorts TaskInfo objects by comparing their Type
 * against names registered in GetBlueprints.
 */
using System;
using System.Linq;
using System.Threading;
using Common;
using Common.Exceptions;
using Daldario.Synchronization;
using Daldario.Viis.Infrastructures.Dto.TaskResults;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Virtualization3.Core.Tasks;
using Daldario.Virtualization3.Core.Tasks.Configure;
using Daldario.Virtualization3.Core.Tasks.Configure.OpenStack;
using Daldario.Virtualization3.Core.Tasks.Deploy;
using Daldario.Virtualization3.Core.Tasks.Deploy.OpenStack;
using Daldario.Virtualization3.Core.Tasks.Delete;
using Daldario.Virtualization3.Core.Tasks.Delete.OpenStack;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;

namespace Daldario.Virtualization3.Core;

/// <summary>
/// Every member that reads or changes the initialized state does so under one write lock.
/// Initialization, stopping and task starts therefore run one at a time.
/// </summary>
[SvmManagementLogTarget]
public class SvmManager : ISvmManager, IInitializableService, ITaskBlueprintProvider
{
    /// <summary>
    /// Only Initialize and Stop change this, both under the write lock; while it is false the three
    /// scenario methods throw instead of starting a task.
    /// </summary>
    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Only write locks are taken on this lock, so even the scenario methods exclude each other,
    /// not just Initialize and Stop.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock = new();
    private readonly ITaskManager _taskManager;
    private readonly IComponentLogger _logger;

    public SvmManager(ITaskManager taskManager, IComponentLogger logger)
    {
        _taskManager = taskManager;
        _logger = logger.CreateChildLogger(GetType());
    }

    /// <summary>
    /// A second call returns early with no further check. If the task manager is not initialized,
    /// it logs an error and throws while IsInitialized stays false, so a later call can succeed
    /// once the task manager is up.
    /// </summary>
    public void Initialize()
    {
        // The lock is released when the using variable is disposed at the end of the method,
        // including when the exception below is thrown.
        using var writeLocker = new WriteLocker(_lock);

        if (IsInitialized)
            return;

        if (!_taskManager.IsInitialized)
        {
            _logger.Error($"Cannot start {GetType()} service: {nameof(ITaskManager)} is not started yet");
            throw new ServiceNotStartedYetException(nameof(ITaskManager));
        }

        IsInitialized = true;
    }

    /// <summary>
    /// Builds a new array of thirteen registrations on each call, each pairing a type name and
    /// description with the blueprint class, its parameter type, its result type and its rollback
    /// info type. The strings tested in TaskInfoDeploymentExtension repeat some of these names, so
    /// renaming one here needs the same change there for those checks to keep matching.
    /// </summary>
    public TaskBlueprintRegistration[] GetBlueprints()
    {
        return new[]
        {
            new TaskBlueprintRegistration(
                "DeployMultipleSvm",
                "Deploys svms from image",
                typeof(MultipleDeploySvmBlueprint),
                typeof(MultipleDeploySvmBlueprint.MultipleDeploySvmBlueprintParameters),
                typeof(bool),
                typeof(MultipleDeploySvmBlueprint.MultipleDeploySvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "DeploySvm",
                "Deploys svm from image",
                typeof(DeploySvmBlueprint),
                typeof(DeploySvmBlueprint.DeploySvmBlueprintParameters),
                typeof(DeploySvmTaskResult),
                typeof(DeploySvmBlueprint.DeploySvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "DeployMultipleOpenStackSvm",
                "Deploys svms on OpenStack from image",
                typeof(MultipleOpenStackDeploySvmBlueprint),
                typeof(MultipleOpenStackDeploySvmBlueprint.MultipleOpenStackDeploySvmBlueprintParameters),
                typeof(bool),
                typeof(MultipleOpenStackDeploySvmBlueprint.MultipleOpenStackDeploySvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "DeployOpenStackSvm",
                "Deploys svm on OpenStack from image",
                typeof(OpenStackDeploySvmBlueprint),
                typeof(OpenStackDeploySvmBlueprint.OpenStackDeploySvmBlueprintParameters),
                typeof(DeploySvmTaskResult),
                typeof(OpenStackDeploySvmBlueprint.OpenStackDeploySvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "DeploySvmStep",
                "Svm deployment step",
                typeof(ExecuteJobBlueprint),
                typeof(ExecuteJobBlueprint.ExecuteJobParameters),
                typeof(bool),
                typeof(ExecuteJobBlueprint.ExecuteJobRollbackInfo)),
            new TaskBlueprintRegistration(
                "ConfigMultipleSvm",
                "Configures multiple existing svms",
                typeof(MultipleConfigureSvmBlueprint),
                typeof(MultipleConfigureSvmBlueprint.MultipleConfigureSvmBlueprintParameters),
                typeof(bool),
                typeof(MultipleConfigureSvmBlueprint.MultipleConfigureSvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "ConfigSvm",
                "Configures an existing svm",
                typeof(ConfigureSvmBlueprint),
                typeof(ConfigureSvmBlueprint.ConfigureSvmBlueprintParameters),
                typeof(bool),
                typeof(ConfigureSvmBlueprint.ConfigureSvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "ConfigMultipleOpenStackSvm",
                "Configures multiple existing OpenStack svms",
                typeof(MultipleOpenStackConfigureSvmBlueprint),
                typeof(MultipleOpenStackConfigureSvmBlueprint.MultipleConfigureSvmBlueprintParameters),
                typeof(bool),
                typeof(MultipleOpenStackConfigureSvmBlueprint.MultipleConfigureSvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "ConfigOpenStackSvm",
                "Configures an existing OpenStack svm",
                typeof(OpenStackConfigureSvmBlueprint),
                typeof(OpenStackConfigureSvmBlueprint.ConfigureSvmBlueprintParameters),
                typeof(bool),
                typeof(OpenStackConfigureSvmBlueprint.ConfigureSvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "DeleteMultipleSvm",
                "Deletes multiple existing svms",
                typeof(MultipleDeleteSvmBlueprint),
                typeof(MultipleDeleteSvmBlueprint.MultipleDeleteSvmBlueprintParameters),
                typeof(bool),
                typeof(MultipleDeleteSvmBlueprint.MultipleDeleteSvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "DeleteSvm",
                "Deletes an existing svm",
                typeof(DeleteSvmBlueprint),
                typeof(DeleteSvmBlueprint.DeleteSvmBlueprintParameters),
                typeof(bool),
                typeof(DeleteSvmBlueprint.DeleteSvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "DeleteMultipleOpenStackSvm",
                "Deletes multiple existing OpenStack svms",
                typeof(MultipleOpenStackDeleteSvmBlueprint),
                typeof(MultipleOpenStackDeleteSvmBlueprint.MultipleDeleteSvmBlueprintParameters),
                typeof(bool),
                typeof(MultipleOpenStackDeleteSvmBlueprint.MultipleDeleteSvmBlueprintRollbackInfo)),
            new TaskBlueprintRegistration(
                "DeleteOpenStackSvm",
                "Deletes an existing OpenStack svm",
                typeof(OpenStackDeleteSvmBlueprint),
                typeof(OpenStackDeleteSvmBlueprint.DeleteSvmBlueprintParameters),
                typeof(bool),
                typeof(OpenStackDeleteSvmBlueprint.DeleteSvmBlueprintRollbackInfo))
        };
    }

    /// <summary>
    /// The lock is held across validation and task start, so Stop cannot clear the flag between the
    /// initialized check and StartTask.
    /// </summary>
    public TaskInfo DeploySvm(SvmScenario svmDeployScenario)
    {
        using var writeLocker = new WriteLocker(_lock);
        // Running this before validation means an uninitialized manager fails with
        // ServiceNotStartedYetException before the validator is given the task manager.
        ThrowIfNotInitialized();

        // Any exception from the validator leaves this method before a task is started.
        DeploymentParameterValidator.CheckDeployParameters(_taskManager, _logger, svmDeployScenario);

        // Only the first config decides the platform, so one scenario goes to a single
        // multiple-svm task for either OpenStack or a host; the validator runs first and is relied
        // on to reject an empty config list before First() would throw.
        var deploymentLocationType = svmDeployScenario.SvmConfigs.First().DeploymentInfo.DeploymentLocationType;
        // For example, a scenario whose first config is OpenStackProject and whose second is Host
        // starts a single MultipleOpenStackDeploySvmBlueprint task carrying both configs.
        switch (deploymentLocationType)
        {
            case SvmDeploymentLocationType.OpenStackProject:
                // The whole scenario, every config included, goes into the parameters object of
                // the one task.
                var openStackMultipleDeploySvmParam = new MultipleOpenStackDeploySvmBlueprint.MultipleOpenStackDeploySvmBlueprintParameters { SvmScenario = svmDeployScenario };
                return _taskManager.StartTask<MultipleOpenStackDeploySvmBlueprint>(TaskAccessPolicy.NoRestrictions, openStackMultipleDeploySvmParam);
            case SvmDeploymentLocationType.Host:
                var hypervisorMultipleDeploySvmParam = new MultipleDeploySvmBlueprint.MultipleDeploySvmBlueprintParameters { SvmScenario = svmDeployScenario };
                return _taskManager.StartTask<MultipleDeploySvmBlueprint>(TaskAccessPolicy.NoRestrictions, hypervisorMultipleDeploySvmParam);
            // Location types other than OpenStack and host are rejected here rather than started
            // as a task.
            default:
                throw new ArgumentOutOfRangeException("svmDeploymentLocationType");
        }
    }

    /// <summary>
    /// Follows the same steps as DeploySvm but with the configure validator and the configure
    /// blueprints; dispatch still depends only on the first config.
    /// </summary>
    public TaskInfo ConfigureSvm(SvmScenario svmConfigureScenario)
    {
        using var writeLocker = new WriteLocker(_lock);
        ThrowIfNotInitialized();

        DeploymentParameterValidator.CheckConfigureParameters(_taskManager, _logger, svmConfigureScenario);

        // As in DeploySvm, an empty SvmConfigs list makes First() throw InvalidOperationException
        // unless CheckConfigureParameters rejects it first.
        var deploymentLocationType = svmConfigureScenario.SvmConfigs.First().DeploymentInfo.DeploymentLocationType;
        switch (deploymentLocationType)
        {
            case SvmDeploymentLocationType.OpenStackProject:
                var openStackMultipleSvmParam = new MultipleOpenStackConfigureSvmBlueprint.MultipleConfigureSvmBlueprintParameters { SvmScenario = svmConfigureScenario };
                return _taskManager.StartTask<MultipleOpenStackConfigureSvmBlueprint>(TaskAccessPolicy.NoRestrictions, openStackMultipleSvmParam);
            case SvmDeploymentLocationType.Host:
                var hypervisorMultipleSvmParam = new MultipleConfigureSvmBlueprint.MultipleConfigureSvmBlueprintParameters() { SvmScenario = svmConfigureScenario };
                return _taskManager.StartTask<MultipleConfigureSvmBlueprint>(TaskAccessPolicy.NoRestrictions, hypervisorMultipleSvmParam);
            default:
                throw new ArgumentOutOfRangeException("svmDeploymentLocationType");
        }
    }

    /// <summary>
    /// Follows the same steps as DeploySvm with the delete validator and delete blueprints,
    /// choosing the platform from the first config alone.
    /// </summary>
    public TaskInfo DeleteSvm(SvmScenario svmDeleteScenario)
    {
        using var writeLocker = new WriteLocker(_lock);
        ThrowIfNotInitialized();

        DeploymentParameterValidator.CheckDeleteParameters(_taskManager, _logger, svmDeleteScenario);

        // An empty SvmConfigs list makes First() throw unless CheckDeleteParameters rejects it
        // first.
        var deploymentLocationType = svmDeleteScenario.SvmConfigs.First().DeploymentInfo.DeploymentLocationType;
        switch (deploymentLocationType)
        {
            case SvmDeploymentLocationType.OpenStackProject:
                var openStackMultipleSvmParam = new MultipleOpenStackDeleteSvmBlueprint.MultipleDeleteSvmBlueprintParameters() { SvmScenario = svmDeleteScenario };
                return _taskManager.StartTask<MultipleOpenStackDeleteSvmBlueprint>(TaskAccessPolicy.NoRestrictions, openStackMultipleSvmParam);
            case SvmDeploymentLocationType.Host:
                var hypervisorMultipleSvmParam = new MultipleDeleteSvmBlueprint.MultipleDeleteSvmBlueprintParameters { SvmScenario = svmDeleteScenario };
                return _taskManager.StartTask<MultipleDeleteSvmBlueprint>(TaskAccessPolicy.NoRestrictions, hypervisorMultipleSvmParam);
            default:
                throw new ArgumentOutOfRangeException("svmDeleteLocationType");
        }
    }

    /// <summary>
    /// Calling this twice is harmless. It only clears the flag and does nothing to tasks already
    /// started, and a later Initialize can set the flag again after rechecking the task manager.
    /// </summary>
    public void Stop()
    {
        using var writeLocker = new WriteLocker(_lock);
        if (!IsInitialized)
            return;

        IsInitialized = false;
    }

    /// <summary>
    /// The exception names this class, whereas the failure in Initialize names ITaskManager.
    /// </summary>
    private void ThrowIfNotInitialized()
    {
        if (!IsInitialized)
            throw new ServiceNotStartedYetException(GetType().Name);
    }
}

/// <summary>
/// Classifies tasks by exact, case-sensitive comparison of TaskInfo.Type against fixed names.
/// </summary>
internal static class TaskInfoDeploymentExtension
{
    /// <summary>
    /// True for the six multiple-svm names, deploy, configure and delete on both platforms;
    /// single-svm names and "DeploySvmStep" give false.
    /// </summary>
    public static bool IsMultipleDeploymentTask(this TaskInfo taskInfo)
    {
        return taskInfo.Type is "DeployMultipleSvm" or "DeployMultipleOpenStackSvm" or "ConfigMultipleSvm" or "ConfigMultipleOpenStackSvm" or "DeleteMultipleSvm" or "DeleteMultipleOpenStackSvm" ;
    }

    /// <summary>
    /// Only the two single-svm deploy names match, so a Type of "DeployMultipleSvm" gives false
    /// here but true from IsMultipleDeploymentTask.
    /// </summary>
    public static bool IsDeployTask(this TaskInfo taskInfo)
    {
        return taskInfo.Type is "DeploySvm" or "DeployOpenStackSvm";
    }
}
