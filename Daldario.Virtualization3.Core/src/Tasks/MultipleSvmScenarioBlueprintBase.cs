/*
 * Base for scenario tasks that run one child task per SVM config. A single InfrastructurePool is
 * shared by all children of one run, every child task is created before any is started, and
 * children then run in parallel up to the scenario's ParallelDeployments limit. Each child status
 * update refreshes its entry and reports the floored average of all children's progress as the
 * parent's progress. The pool is disposed only after every child has completed or the loop has
 * been cancelled.
 */
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Extensions;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization3.Core.Tasks
{
    public abstract class MultipleSvmBlueprintParametersBase
    {
        public SvmScenario SvmScenario { get; set; }
    }

    public abstract class MultipleSvmScenarioBlueprintBase<TParameter, TResult, TRollbackInfo> :
        TaskBlueprintBase<TParameter, TResult, TRollbackInfo> where TParameter : MultipleSvmBlueprintParametersBase
    {
        protected readonly IInfrastructuresManager _infrastructuresManager;
        protected readonly ITaskManager _taskManager;
        protected readonly IComponentLogger _logger;

        protected MultipleSvmScenarioBlueprintBase(
            ITaskManager taskManager,
            IInfrastructuresManager infrastructuresManager,
            IComponentLogger parentComponentLogger)
        {
            _taskManager = taskManager;
            _infrastructuresManager = infrastructuresManager;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        protected async Task CreateAndRunTaskForeachSvm<ChildTaskType, ChildTaskTypeParameter>(
            TaskExecutionToken<TParameter, TRollbackInfo> executionToken,
            Func<ChildTaskTypeParameter> childTaskParameterTemplateFactory)
                where ChildTaskType : ITaskBlueprint
                where ChildTaskTypeParameter : SvmScenarioParametersBase
        {
            var svmScenario = executionToken.Parameter.SvmScenario;
            // Builds the logger from the parent component logger, keyed by this task's ID, so
            // child loggers are grouped per run.
            var logger = _logger.ParentComponentLogger().CreateChildLogger(GetType(), executionToken.TaskInfo.Id);
            // Disposed when the method exits, including on cancellation or failure, which
            // disconnects every clone the children obtained from it.
            using var infrastructurePool = new InfrastructurePool(_infrastructuresManager, svmScenario.SvmConfigs, logger);
            var svmConfigToTask = new Dictionary<SvmConfig, TaskInfo>();
            foreach (var svmConfig in svmScenario.SvmConfigs)
            {
                // The factory is called per config so each child gets its own parameter object to
                // fill in.
                var innerTaskTypeParameter = childTaskParameterTemplateFactory();
                innerTaskTypeParameter.SvmConfig = svmConfig;
                innerTaskTypeParameter.InfrastructurePool = infrastructurePool;
                innerTaskTypeParameter.Logger = logger;

                // These keys are the literals also named in SvmScenariosConstants; the svmId and
                // svmName entries are added only when non-blank.
                var taskStreamPath = new List<KeyValuePair<string, string>>
                {
                    KeyValuePair.Create("infrastructureId", svmConfig.DeploymentInfo.DeploymentTarget.InfrastructureId),
                    KeyValuePair.Create("hostId", svmConfig.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id)
                };
                if (!string.IsNullOrWhiteSpace(svmConfig.DeploymentInfo.DeploymentTarget.SvmId))
                {
                    taskStreamPath.Add(KeyValuePair.Create("svmId", svmConfig.DeploymentInfo.DeploymentTarget.SvmId));
                }
                if (!string.IsNullOrWhiteSpace(svmConfig.SvmSettings?.Name))
                {
                    taskStreamPath.Add(KeyValuePair.Create("svmName", svmConfig.SvmSettings.Name));
                }
                // Tasks are only created here; because all exist before any starts, progress
                // averages over every child from the first report onward.
                svmConfigToTask[svmConfig] = _taskManager.CreateTask<ChildTaskType>(TaskAccessPolicy.NoRestrictions, innerTaskTypeParameter,
                    executionToken.TaskInfo.Id, data: taskStreamPath);
            }
            // Cancellation stops launching further children and makes ForEachAsync throw
            // OperationCanceledException.
            await Parallel.ForEachAsync(svmScenario.SvmConfigs, new ParallelOptions()
            {
                MaxDegreeOfParallelism = svmScenario.ParallelDeployments,
                CancellationToken = executionToken.CancellationToken
            }, async (svmConfig, cancelToken) =>
            {
                var taskInfo = svmConfigToTask[svmConfig];
                var taskId = taskInfo.Id;
                logger.Trace($"Starting svm scenario {typeof(ChildTaskType)} for " +
                    string.Join(", ", taskInfo.Data.Select(x => x.Key + ": " +x.Value)));
                _taskManager.StartTask(taskId);
                await _taskManager.WaitForCompletionAsync(taskId, (newTaskInfo) =>
                {
                    // The latest TaskInfo replaces the entry so the average uses each child's
                    // current progress.
                    svmConfigToTask[svmConfig] = newTaskInfo;
                    executionToken.Report(CalculateCurrentProgress(svmConfigToTask.Values));
                });
            });
            // Turns a cancellation that did not surface as an exception from the loop into
            // OperationCanceledException.
            executionToken.CancellationToken.ThrowIfCancellationRequested();
        }

        private int CalculateCurrentProgress(IEnumerable<TaskInfo> taskInfo)
        {
            // Floors the mean: progress 50, 75 and 100 gives 75; 33 and 34 gives 33.5, reported as
            // 33. With no configs the progress callback never runs, so Average is not called on an
            // empty sequence.
            return (int)Math.Floor(taskInfo.Select(x => x.Progress).Average());
        }
    }
}
