/*
 * Gives derived SVM configuration blueprints two helpers: GetSvmInventoryObject, which resolves a
 * VM from an infrastructure and rejects it unless it is an SVM of a supported version, and
 * RunReconfigureSvmSteps, which runs a set of configuration jobs. Each job is wrapped in an
 * ExecuteJobBlueprint subtask, and the subtasks are started and awaited one at a time through the
 * task manager. The SVM's name and IP addresses are written to the task data before the steps,
 * after each step and once more at the end. The first failed subtask stops the run, cancels the
 * remaining subtasks and makes the method return false.
 */
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.Virtualization3.Core.InventoryAdapters;
using Daldario.Virtualization3.Interfaces;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Configuration;
using Daldario.Viis.Tasks.Interfaces.Extensions;

namespace Daldario.Virtualization3.Core.Tasks.Configure
{
    /// <summary>
    /// TParameter must derive from SvmScenarioParametersBase so the execution token carries SVM
    /// scenario parameters for the helper calls.
    /// </summary>
    public abstract class ConfigureSvmBlueprintBase<TParameter, TResult, TRollbackInfo>
        : TaskBlueprintBase<TParameter, TResult, TRollbackInfo>
        where TParameter : SvmScenarioParametersBase
    {
        /// <summary>
        /// Injected services are kept protected so derived blueprints can use them directly.
        /// </summary>
        protected readonly ITaskManager _taskManager;
        protected readonly IRemotePortChecker _remotePortChecker;
        protected readonly ISshClientFactory _sshClientFactory;
        protected readonly IConfigDataProvider _configDataProvider;
        protected ConfigureSvmBlueprintBase(
            ITaskManager taskManager,
            IRemotePortChecker remotePortChecker,
            ISshClientFactory sshClientFactory,
            IConfigDataProvider configDataProvider)
        {
            _taskManager = taskManager;
            _remotePortChecker = remotePortChecker;
            _sshClientFactory = sshClientFactory;
            _configDataProvider = configDataProvider;
        }

        protected async Task<bool> RunReconfigureSvmSteps(
            VirtualMachineAdapter svm,
            TaskExecutionToken<TParameter, TRollbackInfo> executionToken,
            IDictionary<ConfigStepType, IStartableJob> configurationJobs,
            IComponentLogger logger)
        {
            // update name and ips in db
            SvmScenariosHelper.UpdateSvmNameTaskData_NoThrow(executionToken, svm, logger);
            SvmScenariosHelper.UpdateSvmIpAddressesTaskData_NoThrow(executionToken, svm, logger);

            // When there are no jobs this is zero, but the loop below never runs, so
            // progressCapacity is never called with it.
            uint stepCount = (uint)configurationJobs.Count;

            // Integer percentage of steps done, capped at 100; with 3 steps it gives 33, 66 and
            // then 100.
            uint progressCapacity(uint n) => Math.Min(100u, 100u * n / stepCount);

            // Create framework tasks (ExecuteJob) for all configuration steps
            var executeJobTasks = new List<TaskInfo>();

            // Subtasks are created in the dictionary's enumeration order, and that order is the
            // order the steps run in.
            foreach (KeyValuePair<ConfigStepType, IStartableJob> job in configurationJobs)
            {
                // NOTE: It's important to lazily initialize job with by using lambda.
                // Otherwise, the job will be initialized at configuration start (all at once), not in proper order.
                ExecuteJobBlueprint.ExecuteJobParameters _executeJobParams = new()
                {
                    Job = () => job.Value.Start()
                };

                // The subtask is only created here, not started; it gets the current task's id and
                // a configStepName entry holding the step key.
                executeJobTasks.Add(_taskManager.CreateTask<ExecuteJobBlueprint>(TaskAccessPolicy.NoRestrictions, _executeJobParams, executionToken.TaskInfo.Id, data: new List<KeyValuePair<string, string>>()
                {
                    KeyValuePair.Create("configStepName", job.Key.ToString()),
                }));
            }

            // Declared outside the loop so the failure branch knows which subtasks come after the
            // failed one.
            var currentSubTaskIndex = 0;

            try
            {
                for (; currentSubTaskIndex < executeJobTasks.Count; currentSubTaskIndex++)
                {
                    string currentSubTaskId = executeJobTasks[currentSubTaskIndex].Id;

                    // Starting and then awaiting each subtask before the next keeps the steps
                    // strictly sequential.
                    _taskManager.StartTask(currentSubTaskId);
                    await _taskManager.WaitCompletion(currentSubTaskId);

                    // update ip addresses in db
                    SvmScenariosHelper.UpdateSvmIpAddressesTaskData_NoThrow(executionToken, svm, logger);

                    // The IP refresh above runs before this check, so IP changes made by a failed
                    // step are still recorded.
                    if (_taskManager.GetTask(currentSubTaskId).State.IsFailed())
                    {
                        // exit loop, cancel subtasks below
                        for (var j = currentSubTaskIndex + 1; j < executeJobTasks.Count; j++)
                        {
                            string newCurrentSubTaskId = executeJobTasks[j].Id;

                            // Cancel errors are logged and swallowed so every later subtask still
                            // gets a cancel attempt.
                            try
                            {
                                await _taskManager.CancelTaskAsync(newCurrentSubTaskId);
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex, $"Error while canceling task {newCurrentSubTaskId}");
                            }
                        }
                        // The finally block still refreshes the name and IPs before false is
                        // returned.
                        return false;
                    }

                    // Cancellation is checked only between steps, after a step has succeeded.
                    executionToken.CancellationToken.ThrowIfCancellationRequested();
                    executionToken.Report((int)progressCapacity((uint)(currentSubTaskIndex + 1)));
                }
            }
            finally
            {
                // update name and ips in db
                SvmScenariosHelper.UpdateSvmNameTaskData_NoThrow(executionToken, svm, logger);
                SvmScenariosHelper.UpdateSvmIpAddressesTaskData_NoThrow(executionToken, svm, logger);
            }

            return true;
        }

        /// <summary>
        /// Configuration steps are not undone; rollback completes at once.
        /// </summary>
        protected override Task PerformRollbackAsyncCore(TaskRollbackToken<TRollbackInfo> rollbackToken)
        {
            return Task.CompletedTask;
        }

        protected VirtualMachineAdapter GetSvmInventoryObject(IInfrastructure infrastructure, string svmId)
        {
            // Both a missing object and an object that is not a VirtualMachineAdapter are reported
            // as VM-not-found, with the id in vmId.
            if (!infrastructure.TryGetInventoryObject(svmId, out IInventoryObject inventoryObject)
                || inventoryObject is not VirtualMachineAdapter svm)
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_VirtualMachineNotFound)
                {
                    Data = { ["vmId"] = svmId },
                };
            }

            if (!svm.IsSvm)
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_VirtualMachineIsNotSvm)
                {
                    Data = { ["vmId"] = svmId },
                };
            }

            var svmVersion = svm.SvmVersion!;
            // Only major and minor are compared, so an SVM at 3.2.7 passes if 3.2.0 is in the
            // supported list.
            if (!_configDataProvider.Svm.SupportedSvmVersions.Any(
                allowed => allowed.Major == svmVersion.Major && allowed.Minor == svmVersion.Minor))
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_SvmVersionIsNotSupported)
                {
                    Data = { ["svmVersion"] = svmVersion },
                };
            }

            return svm;
        }
    }
}
