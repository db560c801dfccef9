/*
 * Deploys an SVM by running each step of a deployment token as a child task, one after another. An
 * image integrity check can run first as its own task. After each step the SVM id and IP addresses
 * known so far are copied into the task data, and progress is reported. If a step fails, the tasks
 * that have not run yet are cancelled. Rollback runs the token's rollback steps through a job
 * queue unless configuration disables it, and the token is finalized in every case. The class also
 * checks the image manifest and resolves the vendor and file info for the target infrastructure.
 */
namespace Daldario.Virtualization3.Core.Tasks.Deploy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Configuration;
    using Daldario.Viis.Hypervisors.Common.Extensions;
    using Daldario.Viis.Hypervisors.Core;
    using Daldario.Viis.Hypervisors.Core.Extensions;
    using Daldario.Viis.Hypervisors.Core.Jobs;
    using Daldario.Viis.Hypervisors.Deployment;
    using Daldario.Viis.Hypervisors.ImageValidation;
    using Daldario.Viis.Hypervisors.SettingsManagement;
    using Daldario.Viis.Infrastructures.Interfaces;
    using Daldario.Viis.Tasks.Interfaces;
    using Daldario.Viis.Tasks.Interfaces.Exceptions;
    using Daldario.Viis.Tasks.Interfaces.Extensions;
    using Daldario.Virtualization3.Interfaces;
    using Daldario.Virtualization3.Interfaces.Models;
    using Daldario.Virtualization3.Interfaces.Models.Image;
    using Daldario.Virtualization3.Interfaces.Models.Scenarios;
    using Daldario.VIIS.Logging;
    using NetworkAddressingType = Daldario.Viis.Hypervisors.Deployment.Settings.NetworkAddressingType;

    /// <summary>
    /// TRollbackInfo is constrained to DeploySvmBlueprintRollbackInfoBase so that rollback can
    /// reach the deployment token, settings provider and logger stored during deployment.
    /// </summary>
    public abstract class DeploySvmBlueprintBase<TParameter, TResult, TRollbackInfo>
        : TaskBlueprintBase<TParameter, TResult, TRollbackInfo>
        where TParameter : DeployBlueprintParametersBase
        where TRollbackInfo : DeploySvmBlueprintRollbackInfoBase
    {
        #region Common

        protected readonly ISvmImageManager _svmImageManager;
        protected readonly ITaskManager _taskManager;
        protected readonly IConfigDataProvider _configDataProvider;

        protected DeploySvmBlueprintBase(ISvmImageManager svmImageManager, ITaskManager taskManager, IConfigDataProvider configDataProvider)
        {
            this._svmImageManager = svmImageManager;
            this._taskManager = taskManager;
            this._configDataProvider = configDataProvider;
        }

        /// <summary>
        /// Returns the SVM id from the deployment details once every task has run, or null as soon
        /// as one task ends in a failed state. If cancellation is requested,
        /// OperationCanceledException is thrown between steps.
        /// </summary>
        protected async Task<string> RunDeploySvmSteps(TaskExecutionToken<TParameter, TRollbackInfo> executionToken, IDeploymentToken deploymentToken,
            ISettingsProvider settingsProvider, IComponentLogger logger)
        {
            SvmScenarioImageInfo svmImageInfo = executionToken.Parameter.SvmImageInfo;

            // This is the progress denominator, so it is raised below when a validation task is
            // added; it then always equals the number of tasks.
            uint stepCount = (uint) (deploymentToken.DeploymentSteps.Count());
            List<TaskInfo> deployTasks = new List<TaskInfo>();

            if (!svmImageInfo.SkipCheckIntegrity)
            {
                // The validation task is created as a child of this task and added first, so it
                // runs before any deployment step.
                deployTasks.Add(_taskManager.CreateTask<ValidateSvmImageBlueprint>(TaskAccessPolicy.NoRestrictions,
                    new ValidateSvmImageBlueprint.ValidateSvmImageBlueprintParameters()
                    {
                        SvmImageId = svmImageInfo.SvmImageId,
                        Logger = logger,
                    },
                    executionToken.TaskInfo.Id));

                stepCount++;
            }

            // Integer progress after n finished tasks. For example, 4 steps plus validation gives
            // 5, so after task 2 the value is 100*2/5 = 40. When no tasks exist this is never
            // called, so a zero stepCount does no harm.
            Func<uint, uint> countRatio = n => Math.Min(100, (100 * n) / stepCount);

            foreach (var deploymentStep in deploymentToken.DeploymentSteps)
            {
                // Each step is wrapped in its own ExecuteJobBlueprint task tagged with its step
                // type under "deployStepName". The lambda captures the per-iteration foreach
                // variable, so each task runs its own step.
                deployTasks.Add(_taskManager.CreateTask<ExecuteJobBlueprint>(TaskAccessPolicy.NoRestrictions, new ExecuteJobBlueprint.ExecuteJobParameters()
                    {
                        Job = () => deploymentStep.Run(settingsProvider)
                    }, executionToken.TaskInfo.Id,
                    data: new List<KeyValuePair<string, string>>(new[]
                    {
                        KeyValuePair.Create("deployStepName", Converters.ToDeployStepType(deploymentStep.GetType()).ToString())
                    })));
            }

            // All tasks were created up front, but each one is started and awaited before the
            // next, which keeps the steps in order.
            for (int stepNumber = 0; stepNumber < deployTasks.Count; ++stepNumber)
            {
                string taskId = deployTasks[stepNumber].Id;

                _taskManager.StartTask(taskId);
                await _taskManager.WaitCompletion(taskId);

                // This runs before the failure check, so an id or IP address reported by a step
                // that then failed still reaches the task data.
                if (deploymentToken.DeploymentDetails?.SvmIpAddresses != null || deploymentToken.DeploymentDetails?.SvmId != null)
                {
                    executionToken.UpdateTaskData(old =>
                    {
                        if (deploymentToken.DeploymentDetails.SvmIpAddresses != null)
                        {
                            // Old entries are removed first, so each step replaces the address
                            // list instead of adding duplicates.
                            old.RemoveAll(keyValuePair => keyValuePair.Key == "svmIpAddress");
                            foreach (string svmIp in deploymentToken.DeploymentDetails.SvmIpAddresses)
                            {
                                old.Add(KeyValuePair.Create("svmIpAddress", svmIp));
                            }
                        }

                        // A blank id can pass the outer null check, but it is never written here.
                        if (!string.IsNullOrWhiteSpace(deploymentToken.DeploymentDetails.SvmId))
                        {
                            old.RemoveAll(keyValuePair => keyValuePair.Key == "svmId");
                            old.Add(KeyValuePair.Create("svmId", deploymentToken.DeploymentDetails.SvmId));
                        }
                    });
                }

                // On failure, each later task gets a cancel attempt. Errors from cancelling are
                // only logged, so one failed cancel does not stop the others. Returning null marks
                // the deployment as unsuccessful.
                if (_taskManager.GetTask(taskId).State.IsFailed())
                {
                    for (int i = stepNumber + 1; i < deployTasks.Count; i++)
                    {
                        string taskToCancelId = deployTasks[i].Id;

                        try
                        {
                            await _taskManager.CancelTaskAsync(taskToCancelId);
                        }
                        catch (Exception e)
                        {
                            logger.Error(e, $"Error while canceling task {taskToCancelId}");
                        }
                    }

                    return null;
                }

                executionToken.CancellationToken.ThrowIfCancellationRequested();
                executionToken.Report((int) countRatio((uint) (stepNumber + 1)));
            }

            // The token is finalized only when every task ended in exactly the Completed state.
            if (deployTasks.All(task => _taskManager.GetTask(task.Id).State == TaskState.Completed))
            {
                deploymentToken.FinalizeDeploymentSafe(logger);
            }

            return deploymentToken.DeploymentDetails.SvmId;
        }

        /// <summary>
        /// Runs synchronously even though it returns a Task. Without a deployment token there is
        /// nothing to undo. The finally block finalizes the token whether the rollback steps
        /// succeed, throw through ThrowIfFailed, or are skipped by configuration.
        /// </summary>
        protected override Task PerformRollbackAsyncCore(TaskRollbackToken<TRollbackInfo> rollbackToken)
        {
            TRollbackInfo taskRollbackInfo = rollbackToken.RollbackInfo;
            if (taskRollbackInfo?.DeploymentToken == null)
            {
                return Task.CompletedTask;
            }

            try
            {
                if (!_configDataProvider.Svm.DisableDeployRollback)
                {
                    new JobQueueProcessor(taskRollbackInfo.DeploymentToken.RollbackSteps
                            .Select<IDeployStep, Func<IJob>>(rollbackStep => () => rollbackStep.Run(taskRollbackInfo.SettingsProvider))
                            .ToReadOnlyCollection(),
                                taskRollbackInfo.Logger)
                                .Start()
                                .WaitCompletion()
                                .ThrowIfFailed();
                }

                return Task.CompletedTask;
            }
            finally
            {
                taskRollbackInfo.DeploymentToken.FinalizeDeploymentSafe(taskRollbackInfo.Logger);
            }
        }

        /// <summary>
        /// Throws TaskFailedException with a specific error code if the image version is
        /// unsupported, the localization is missing, or no image file fits the infrastructure type.
        /// </summary>
        protected void GetSvmImageInfo(DeployBlueprintParametersBase deployBlueprintParameters, IInfrastructure infrastructure,
            out SvmImageFileInfo svmImageInfo, out SvmImageVendorInfo svmVendorInfo, out SvmImageManifestInfo svmImageManifestInfo)
        {
            SvmScenarioImageInfo scenarioImageInfo = deployBlueprintParameters.SvmImageInfo;
            svmImageManifestInfo = _svmImageManager.GetSvmImageInfo(scenarioImageInfo.SvmImageId).ManifestInfo;

            var svmVersion = svmImageManifestInfo.SvmVersion;
            // Only major and minor are compared, so a listed 3.2 accepts any 3.2.x image.
            if (!_configDataProvider.Svm.SupportedSvmVersions.Any(allowed => allowed.Major == svmVersion.Major && allowed.Minor == svmVersion.Minor))
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_SvmVersionIsNotSupported)
                {
                    Data = { ["svmVersion"] = svmVersion }
                };
            }

            if (!svmImageManifestInfo.LanguageToVendorInfo.TryGetValue(scenarioImageInfo.Localization, out svmVendorInfo))
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_LocalizationNotFound)
                {
                    Data = { ["localizationName"] = scenarioImageInfo.Localization }
                };
            }

            // The file type comes from the infrastructure type. If no ImageFileType results, or
            // the manifest has no file for that type, the deployment fails with
            // DEPLOY_SvmImageFileNotFound.
            svmImageInfo = _svmImageManager.GetImageFileType(infrastructure.InfrastructureInfo.Type) is ImageFileType deployFileType && svmImageManifestInfo.ImageTypeToFileInfo.TryGetValue(deployFileType, out var svmImageFileInfo)
                ? svmImageFileInfo
                : throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_SvmImageFileNotFound);
        }

        /// <summary>
        /// Maps the model enum to the deployment-settings enum of the same name. Any value other
        /// than Dynamic or Static throws ArgumentOutOfRangeException.
        /// </summary>
        protected NetworkAddressingType ToNetworkAddressingType(Daldario.Virtualization3.Interfaces.Models.NetworkAddressingType addressingTypeInfo)
        {
            switch (addressingTypeInfo)
            {
                case Daldario.Virtualization3.Interfaces.Models.NetworkAddressingType.Dynamic:
                    return NetworkAddressingType.Dynamic;
                case Daldario.Virtualization3.Interfaces.Models.NetworkAddressingType.Static:
                    return NetworkAddressingType.Static;
                default:
                    throw new ArgumentOutOfRangeException(nameof(addressingTypeInfo));
            }
        }

        #endregion
    }

    /// <summary>
    /// The XmlIgnore properties are left out of XML serialization, so these runtime objects exist
    /// only in memory.
    /// </summary>
    public abstract class DeploySvmBlueprintRollbackInfoBase
    {
        [XmlIgnore]
        public IDeploymentToken DeploymentToken { get; set; }

        [XmlIgnore]
        public ISettingsProvider SettingsProvider { get; set; }

        [XmlIgnore]
        public IComponentLogger Logger { get; set; }
    }
}
