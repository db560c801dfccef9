using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Daldario.Synchronization;
using Daldario.Synchronization.Extensions;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.Viis.Tasks.Interfaces.Extensions;
using Daldario.Viis.Tasks.Interfaces.Persistence;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Tasks.Core
{
    /// <summary>
    /// Represents a task instance.
    /// </summary>
    internal partial class TaskInstance
    {
        private readonly TaskManager _taskManager;
        private readonly ITasksDataProvider _storage;
        private readonly IComponentLogger _logger;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly Task<Task> _bootstrapTask;
        private readonly bool _ignoreRollbackExceptions;
        private readonly InstanceLogger _instanceLogger;

        /// <summary>
        /// Gets the scheduler task identifier.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the scheduler task state.
        /// </summary>
        public TaskState State { get; private set; }

        /// <summary>
        /// Gets the task blueprint.
        /// </summary>
        public ITaskBlueprint Blueprint { get; }

        /// <summary>
        /// Gets the task blueprint registration.
        /// </summary>
        public TaskBlueprintRegistration BlueprintRegistration { get; }

        /// <summary>
        /// Gets the task access policy.
        /// </summary>
        public TaskAccessPolicy AccessPolicy { get; }

        /// <summary>
        /// Gets the task lifetime for completed tasks.
        /// </summary>
        public TimeSpan Lifetime { get; }

        /// <summary>
        /// Gets the scheduler task parameter.
        /// </summary>
        public object Parameter { get; }

        /// <summary>
        /// Gets the underlying .NET task.
        /// </summary>
        public Task Task { get; }

        /// <summary>
        /// Gets the child task instances.
        /// </summary>
        public List<TaskInstance> ChildTaskInstances { get; }

        /// <summary>
        /// Identifier of the parent task or null if the task has no parent.
        /// </summary>
        public string ParentId { get; }

        /// <summary>
        /// Gets the stage.
        /// </summary>
        public string? Stage { get; private set; }

        /// <summary>
        /// Gets the current progress.
        /// </summary>
        public int Progress { get; private set; }

        /// <summary>
        /// Gets the error information.
        /// </summary>
        public TaskErrorInfo? ErrorInfo { get; private set; }

        /// <summary>
        /// Gets the task creation time.
        /// </summary>
        public DateTimeOffset CreationTime { get; }

        /// <summary>
        /// Gets the task last progress change time.
        /// </summary>
        public DateTimeOffset ProgressChangeTime { get; private set; }

        /// <summary>
        /// Gets the task last state change time.
        /// </summary>
        public DateTimeOffset StateChangeTime { get; private set; }

        /// <summary>
        /// Gets the scheduler task start time.
        /// </summary>
        public DateTimeOffset? StartTime { get; private set; }

        /// <summary>
        /// Gets the rollback info.
        /// </summary>
        public object? RollbackInfo { get; private set; }

        /// <summary>
        /// Gets the result.
        /// </summary>
        public object? Result { get; private set; }

        /// <summary>
        /// Gets the result data.
        /// </summary>
        public List<KeyValuePair<string, string>> Data { get; private set; }

        /// <summary>
        /// Gets the cancellation token.
        /// </summary>
        public CancellationToken CancellationToken => _cancellationTokenSource.Token;

        /// <summary>
        /// Creates a new task instance.
        /// </summary>
        /// <param name="id">Task identifier.</param>
        /// <param name="parentId">Identifier of the parent task or null if the task has no parent.</param>
        /// <param name="blueprint">Task blueprint.</param>
        /// <param name="blueprintRegistration">Task blueprint registration.</param>
        /// <param name="accessPolicy">The task access policy.</param>
        /// <param name="lifetime">Task lifetime for completed tasks.</param>
        /// <param name="parameter">Task parameter.</param>
        /// <param name="taskManager">The task manager.</param>
        /// <param name="storage">The persistent storage.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="data">The task result data.</param>
        /// <param name="ignoreRollbackExceptions">Ignore exceptions during the Rollback</param>
        /// <returns>TaskInstance.</returns>
        public static TaskInstance CreateNew_NeedsWriteLock(string id, string? parentId,
            ITaskBlueprint blueprint,
            TaskBlueprintRegistration blueprintRegistration,
            TaskAccessPolicy accessPolicy,
            TimeSpan lifetime,
            object? parameter,
            TaskManager taskManager,
            ITasksDataProvider storage,
            IComponentLogger logger,
            List<KeyValuePair<string, string>> data,
            bool ignoreRollbackExceptions)
        {
            logger.Trace($"TaskInstance.CreateNew(): " +
                          $"id='{id}', " +
                          $"parentId={parentId}, " +
                          $"blueprintRegistration='{blueprintRegistration.Name}', " +
                          $"ignoreRollbackExceptions='{ignoreRollbackExceptions}'");

            // One timestamp is used for creation, progress and state change times, so a new task
            // reports them all equal.
            var now = DateTimeOffset.UtcNow;

            // A new task starts in Created with progress 0, no stage, no start time, no error, no
            // rollback info and no result.
            var task = new TaskInstance(id, parentId, blueprint, blueprintRegistration, accessPolicy,
                lifetime,
                parameter,
                TaskState.Created,
                stage: null,
                progress: 0,
                creationTime: now,
                progressChangeTime: now,
                stateChangeTime: now,
                startTime: null,
                errorInfo: null,
                rollbackInfo: null,
                result: null,
                data: data,
                getTaskFunc: x => x.Execute_NeedsNoLock,
                taskManager: taskManager,
                storage: storage,
                parentLogger: logger,
                ignoreRollbackExceptions);

            return task;
        }

        /// <summary>
        /// Creates a task instance for an existing task with a given Id.
        /// </summary>
        /// <param name="id">Task identifier.</param>
        /// <param name="parentId">Identifier of the parent task or null if the task has no parent.</param>
        /// <param name="blueprint">Task blueprint.</param>
        /// <param name="blueprintRegistration">Task blueprint registration.</param>
        /// <param name="accessPolicy">The task access policy.</param>
        /// <param name="lifetime"> Task lifetime for completed tasks.</param>
        /// <param name="parameter">Task parameter.</param>
        /// <param name="state">The scheduler task state.</param>
        /// <param name="stage">The task stage.</param>
        /// <param name="progress">Current progress.</param>
        /// <param name="creationTime">Task creation time.</param>
        /// <param name="progressChangeTime">Task last progress change time.</param>
        /// <param name="stateChangeTime">Task last state change time.</param>
        /// <param name="startTime">Task start time.</param>
        /// <param name="errorInfo">Error info.</param>
        /// <param name="rollbackInfo">Rollback info.</param>
        /// <param name="result">The task result.</param>
        /// <param name="taskManager">The task manager.</param>
        /// <param name="storage">The persistent storage.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="data">The task result data.</param>
        /// <param name="ignoreRollbackExceptions">Ignore exceptions during the Rollback</param>
        /// <returns>TaskInstance.</returns>
        public static TaskInstance CreateExisting_NeedsWriteLock(string id, string? parentId,
            ITaskBlueprint blueprint,
            TaskBlueprintRegistration blueprintRegistration,
            TaskAccessPolicy accessPolicy,
            TimeSpan lifetime,
            object? parameter,
            TaskState state,
            string? stage,
            int progress,
            DateTimeOffset creationTime,
            DateTimeOffset progressChangeTime,
            DateTimeOffset stateChangeTime,
            DateTimeOffset? startTime,
            TaskErrorInfo? errorInfo,
            object? rollbackInfo,
            object? result,
            List<KeyValuePair<string, string>> data,
            TaskManager taskManager,
            ITasksDataProvider storage,
            IComponentLogger logger,
            bool ignoreRollbackExceptions)
        {
            // State and times are taken from storage as they are; no transition check is made when
            // rebuilding.
            var instance = new TaskInstance(id, parentId, blueprint, blueprintRegistration, accessPolicy,
                lifetime,
                parameter,
                state,
                stage,
                progress,
                creationTime,
                progressChangeTime,
                stateChangeTime,
                startTime,
                errorInfo,
                rollbackInfo,
                result,
                data,
                getTaskFunc: x => x.ResumeProc,
                taskManager: taskManager,
                storage: storage,
                parentLogger: logger,
                ignoreRollbackExceptions);

            return instance;
        }

        private TaskInstance(string id, string? parentId,
            ITaskBlueprint blueprint,
            TaskBlueprintRegistration blueprintRegistration,
            TaskAccessPolicy accessPolicy,
            TimeSpan lifetime,
            object? parameter,
            TaskState state,
            string? stage,
            int progress,
            DateTimeOffset creationTime,
            DateTimeOffset progressChangeTime,
            DateTimeOffset stateChangeTime,
            DateTimeOffset? startTime,
            TaskErrorInfo? errorInfo,
            object? rollbackInfo,
            object? result,
            List<KeyValuePair<string, string>> data,
            Func<TaskInstance,Func<Task>> getTaskFunc,
            TaskManager taskManager,
            ITasksDataProvider storage,
            IComponentLogger parentLogger,
            bool ignoreRollbackExceptions)
        {
            _taskManager = taskManager;
            _storage = storage;
            // The child logger is tied to this type and task id, so its entries can be told apart
            // per task.
            _logger = parentLogger.CreateChildLogger(GetType(), id);
            _ignoreRollbackExceptions = ignoreRollbackExceptions;

            State = state;
            Stage = stage;
            Progress = progress;
            ErrorInfo = errorInfo;
            Result = result;
            Data = data;

            Id = id;
            ParentId = parentId;
            // The list starts empty on every instance, including rebuilt ones.
            ChildTaskInstances = new List<TaskInstance>();
            AccessPolicy = accessPolicy;
            Lifetime = lifetime;
            Blueprint = blueprint;
            BlueprintRegistration = blueprintRegistration;
            Parameter = parameter;
            CreationTime = creationTime;
            ProgressChangeTime = progressChangeTime;
            StateChangeTime = stateChangeTime;
            StartTime = startTime;
            RollbackInfo = rollbackInfo;
            _instanceLogger = new InstanceLogger(_logger, nameof(TaskInstance), GetDebugInformation);

            _cancellationTokenSource = new CancellationTokenSource();
            // The body is created cold and only runs once Start_NeedsWriteLock or
            // Resume_NeedsNoLock calls Start, so construction never begins work by itself; passing
            // the cancellation token means a start after cancellation leaves the outer task
            // cancelled instead of running the body.
            _bootstrapTask = new Task<Task>(async () =>
            {
                try
                {
                    // getTaskFunc picks the body: new instances run Execute_NeedsNoLock, while
                    // instances rebuilt from storage run ResumeProc, which only finishes an
                    // interrupted stop.
                    await getTaskFunc.Invoke(this).Invoke();
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, $"TaskInstance.Task: Unhandled exception");
                    // The exception is logged here and then rethrown so that Task still faults and
                    // awaiting code sees the failure.
                    throw;
                }
            }, CancellationToken);


            // Unwrap gives a single task that finishes when the inner async body finishes, not
            // when the outer delegate returns its inner task; callers awaiting Task therefore
            // observe the real outcome, including a rethrown exception.
            Task = _bootstrapTask.Unwrap();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
            => GetDebugInformation();

        /// <summary>
        /// Returns the task debug information.
        /// </summary>
        /// <returns>String.</returns>
        public string GetDebugInformation()
            => $"{{Id='{Id}', Type='{BlueprintRegistration.Name}', State='{State}'}}";

        /// <summary>
        /// Starts the task asynchronously.
        /// </summary>
        public void Start_NeedsWriteLock()
        {
            // Only a queued task may start; any other state throws before storage is touched.
            CheckState(TaskState.Queued);

            using (var transaction = UpgradeToStorageWriteLock())
            {
                GoToStarting_NeedsStorageWriteLock(transaction);
            }

            // The body runs on the thread pool; Start throws if the task has already been started.
            _bootstrapTask.Start(TaskScheduler.Default);
        }

        /// <summary>
        /// Used for instances created by CreateExisting_NeedsWriteLock, whose body is ResumeProc;
        /// no state check is made here.
        /// </summary>
        public void Resume_NeedsNoLock() => _bootstrapTask.Start(TaskScheduler.Default);

        /// <summary>
        /// Cancels the task asynchronously.
        /// </summary>
        public async Task CancelAsync_NeedsNoLock()
        {
            TaskInstance[] childTasks;

            using (var upgradeableReadLock = _taskManager.TaskManagerLock.UpgradeableReadLock())
            {
                // A task already stopping or finished is left alone, which makes repeated cancel
                // calls do nothing beyond logging.
                if (State.IsStopping())
                {
                    _logger.Debug($"Trying to cancel a stopping task, ignoring: {GetDebugInformation()}");
                    return;
                }

                if (State.HasFinished())
                {
                    _logger.Debug($"Trying to cancel an already finished task, ignoring: {GetDebugInformation()}");
                    return;
                }

                // The upgradeable lock is raised to a write lock together with a storage
                // transaction, so the state check above and the state change below happen without
                // another writer in between.
                using (var writeLocker = UpgradeToStorageWriteLock(upgradeableReadLock))
                {
                    // A task that never started has no running body, so it goes straight to
                    // Cancelled; a starting or running task goes to StoppingToCancelled and its
                    // body finishes the move after rollback.
                    if (State.HasNotStartedYet())
                        GoToCancelled_NeedsStorageWriteLock(writeLocker.Transaction);
                    else
                        GoToStoppingToCancelled_NeedsStorageWriteLock(writeLocker.Transaction);
                }
            }

            // The token is cancelled only after the new state has been stored, so a body reacting
            // to cancellation already finds the task in StoppingToCancelled or Cancelled.
            _cancellationTokenSource.Cancel();

            // Child tasks are looked up after the parent lock scope has ended and under a separate
            // read lock, so the upgradeable lock is not held while children are cancelled.
            using (_taskManager.TaskManagerLock.ReadLock())
            {
                childTasks = _taskManager.GetChildTasks_NeedsReadLock(Id);
            }

            // Each child is cancelled by the same method, so the cancellation spreads down through
            // the whole tree of child tasks.
            foreach (var childTask in childTasks)
                childTask.CancelAsync_NeedsNoLock();

            // Awaiting Task lets the caller return only after the body, including its rollback,
            // has finished; a task that faults or is cancelled is logged as a warning and not
            // rethrown.
            try
            {
                await Task;
            }
            catch (Exception exception)
            {
                _logger.Warn(exception, $"Failed to cancel task: {GetDebugInformation()}");
            }
        }

        /// <summary>
        /// Retrieve the task information object. See <see cref="TaskInfo"/>.
        /// </summary>
        /// <returns>The task information object.</returns>
        public TaskInfo GetTaskInfo_NeedsReadLock() =>
            new TaskInfo(
                id: Id,
                description: this.BlueprintRegistration.Description,
                type: this.BlueprintRegistration.Name,
                accessPolicy: this.AccessPolicy,
                state: this.State,
                stage: this.Stage,
                parentTaskId: this.ParentId,
                childTasks: this.ChildTaskInstances?.Select(x => x.GetTaskInfo_NeedsReadLock()).ToList(),
                creationTime: this.CreationTime,
                progressChangeTime: this.ProgressChangeTime,
                stateChangeTime: this.StateChangeTime,
                startTime: this.StartTime,
                progress: this.Progress,
                parameter: this.Parameter,
                result: this.Result,
                data: this.Data,
                errorInfo: this.ErrorInfo,
                rollbackInfo: this.RollbackInfo);

        /// <summary>
        /// Retrieve the task information object. See <see cref="TaskInfo"/>.
        /// </summary>
        /// <returns>The task information object.</returns>
        public TaskInfo GetTaskInfo_NeedsNoLock()
        {
            // Takes the task manager read lock so the info is built from a consistent view of this
            // task and its children.
            using (_taskManager.TaskManagerLock.ReadLock())
                return GetTaskInfo_NeedsReadLock();
        }

        /// <summary>
        /// Sets the task stage.
        /// </summary>
        public void SetStage_NeedsNoLock(string? stage)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(SetStage_NeedsNoLock)),
                () => stage);

            using (var transaction = AcquireStorageWriteLock())
            {
                SetStage_NeedsStorageWriteLock(stage, transaction.Transaction);
            }
        }

        /// <summary>
        /// Sets the task progress.
        /// </summary>
        public void SetProgress_NeedsNoLock(int progress)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(SetProgress_NeedsNoLock)),
                () => progress);

            using (var transaction = AcquireStorageWriteLock())
            {
                SetProgress_NeedsStorageWriteLock(progress, transaction.Transaction);
            }
        }

        /// <summary>
        /// Updates the task result data.
        /// </summary>
        /// <param name="updateAction">Update data by calling the provided action.</param>
        public void UpdateTaskData(Action<List<KeyValuePair<string, string>>> updateAction)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(UpdateTaskData)),
                () => updateAction);

            updateAction(Data);

            // Data is changed in memory by the action and then written in full to storage through
            // a separate data transaction.
            using (var updateTransaction = _storage.UpdateTaskData(Id))
            {
                updateTransaction.SetData(Data);
            }
        }

        public void SetRollbackInfo_NeedsNoLock(object? rollbackInfo)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(SetRollbackInfo_NeedsNoLock)),
                () => rollbackInfo);

            // The field is set under the task manager write lock, but the storage write that
            // follows runs after that lock has been released.
            using (_taskManager.TaskManagerLock.WriteLock()) RollbackInfo = rollbackInfo;
            using (var transaction = _storage.UpdateTask(Id))
            {
                transaction.SetRollbackInfo(RollbackInfo);
            }
        }

        /// <summary>
        /// Moves the task to the <c>Queued</c> state.
        /// </summary>
        public void GoToQueued_NeedsWriteLock()
        {
            // Only a new task may be queued.
            CheckState(TaskState.Created);

            using (var transaction = _storage.UpdateTask(Id))
            {
                SetState_NeedsStorageWriteLock(TaskState.Queued, transaction);
            }
        }

        /// <summary>
        /// Moves the task to the <c>Starting</c> state.
        /// </summary>
        private void GoToStarting_NeedsStorageWriteLock(ITaskUpdateTransaction transaction)
        {
            CheckState(TaskState.Queued);
            SetState_NeedsStorageWriteLock(TaskState.Starting, transaction);
        }

        /// <summary>
        /// Moves the task to the <c>Running</c> state.
        /// </summary>
        private void GoToRunning_NeedsStorageWriteLock(ITaskUpdateTransaction transaction)
        {
            CheckState(TaskState.Starting);
            // The start time is stored before the state, and both go into the same transaction.
            SetStartTime_NeedsStorageWriteLock(DateTimeOffset.UtcNow, transaction);
            SetState_NeedsStorageWriteLock(TaskState.Running, transaction);
        }

        /// <summary>
        /// Moves the task to the <c>Completed</c> state.
        /// </summary>
        private void GoToCompleted_NeedsStorageWriteLock(object? result, ITaskUpdateTransaction transaction)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(GoToCompleted_NeedsStorageWriteLock)),
                () => result);

            CheckState(TaskState.Running);
            // A completed task always reports progress 100 and no stage, whatever values it had
            // before.
            SetProgress_NeedsStorageWriteLock(100, transaction);
            SetStage_NeedsStorageWriteLock(value: null, transaction);
            SetResult_NeedsStorageWriteLock(result, transaction);
            SetState_NeedsStorageWriteLock(TaskState.Completed, transaction);
            // Completing a task frees its slot, so the manager is asked to schedule the next
            // queued task; Failed and Cancelled do the same.
            _taskManager.ScheduleNextTask_NeedsWriteLock();
        }

        /// <summary>
        /// Moves the task to the <c>StoppingToFailed</c> state.
        /// </summary>
        private void GoToStoppingToFailedWithExecutionError_NeedsStorageWriteLock(Exception exception,
            ITaskUpdateTransaction transaction)
        {
            _instanceLogger.TraceMessage(
                exception.ToString(),
                nameof(GoToStoppingToFailedWithExecutionError_NeedsStorageWriteLock));

            _logger.Warn(exception, $"Task execution failed with an exception: taskId='{Id}'");
            // Failure can be reached from Starting as well as Running, since the body can throw
            // before it has moved to Running.
            CheckState(TaskState.Starting, TaskState.Running);
            // A TaskFailedException is kept as a task failure; any other exception is stored as an
            // internal error.
            SetErrorInfo_NeedsStorageWriteLock(exception is TaskFailedException taskFailedException
                ? TaskErrorInfo.CreateForTaskFailed(taskFailedException)
                : TaskErrorInfo.CreateForInternalError(exception), transaction);
            SetState_NeedsStorageWriteLock(TaskState.StoppingToFailed, transaction);
        }

        /// <summary>
        /// Moves the task to the <c>StoppingToFailed</c> state.
        /// </summary>
        private void GoToStoppingToFailedWithChildTasksFailed_NeedsStorageWriteLock(
            IReadOnlyList<TaskInstance> failedTasks, ITaskUpdateTransaction transaction)
        {
            // The joined text is built only when trace logging is on, so the cost is skipped
            // otherwise.
            if (_logger.TraceEnabled)
            {
                var infos = string.Join(", ", failedTasks.Select(x => x.GetDebugInformation()));
                _instanceLogger.TraceMessage(
                    infos,
                    nameof(GoToStoppingToFailedWithChildTasksFailed_NeedsStorageWriteLock));
            }

            CheckState(TaskState.Running);
            // The error info holds a snapshot of each failed child's info, taken at this moment.
            SetErrorInfo_NeedsStorageWriteLock(
                TaskErrorInfo.CreateForChildTasksFailed(failedTasks.Select(x => x.GetTaskInfo_NeedsReadLock()).ToArray()),
                transaction);
            SetState_NeedsStorageWriteLock(TaskState.StoppingToFailed, transaction);
        }

        /// <summary>
        /// Moves the task to the <c>Failed</c> state.
        /// </summary>
        private void GoToFailed_NeedsStorageWriteLock(ITaskUpdateTransaction transaction)
        {
            CheckState(TaskState.StoppingToFailed);
            SetState_NeedsStorageWriteLock(TaskState.Failed, transaction);
            _taskManager.ScheduleNextTask_NeedsWriteLock();
        }

        /// <summary>
        /// Moves the task to the <c>StoppingToCancelled</c> state.
        /// </summary>
        private void GoToStoppingToCancelled_NeedsStorageWriteLock(ITaskUpdateTransaction transaction)
        {
            // Only tasks that have begun can be stopping; not-started tasks are cancelled
            // directly.
            CheckState(TaskState.Starting, TaskState.Running);
            SetState_NeedsStorageWriteLock(TaskState.StoppingToCancelled, transaction);
        }

        /// <summary>
        /// Moves the task to the <c>Cancelled</c> state.
        /// </summary>
        private void GoToCancelled_NeedsStorageWriteLock(ITaskUpdateTransaction transaction)
        {
            // Cancelled is reached either from StoppingToCancelled after rollback, or straight
            // from Created or Queued when the task never started.
            CheckState(TaskState.StoppingToCancelled, TaskState.Queued, TaskState.Created);
            SetState_NeedsStorageWriteLock(TaskState.Cancelled, transaction);
            _taskManager.ScheduleNextTask_NeedsWriteLock();
        }

        private void SetState_NeedsStorageWriteLock(TaskState value, ITaskUpdateTransaction transaction)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(SetState_NeedsStorageWriteLock)),
                () => value);

            // The in-memory state and its change time are set before the transaction call, so both
            // copies carry the same time.
            State = value;
            StateChangeTime = DateTimeOffset.UtcNow;
            transaction.SetState(State, StateChangeTime);
        }

        private void SetStage_NeedsStorageWriteLock(string? value, ITaskUpdateTransaction transaction)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(SetStage_NeedsStorageWriteLock)),
                () => value);

            Stage = value;
            ProgressChangeTime = DateTimeOffset.UtcNow;
            transaction.SetStage(Stage, ProgressChangeTime);
        }

        private void SetProgress_NeedsStorageWriteLock(int value, ITaskUpdateTransaction transaction)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(SetProgress_NeedsStorageWriteLock)),
                () => value);

            Progress = value;
            ProgressChangeTime = DateTimeOffset.UtcNow;
            transaction.SetProgress(Progress, ProgressChangeTime);
        }

        private void SetErrorInfo_NeedsStorageWriteLock(TaskErrorInfo value, ITaskUpdateTransaction transaction)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(SetErrorInfo_NeedsStorageWriteLock)),
                () => value);

            ErrorInfo = value;
            // Only the code, title and detail are stored; any other part of the error info stays
            // in memory only.
            transaction.SetErrorInfo(new PersistentTaskErrorInfo(ErrorInfo.Code, ErrorInfo.Title, ErrorInfo.Detail));
        }

        private void SetResult_NeedsStorageWriteLock(object? value, ITaskUpdateTransaction transaction)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(SetResult_NeedsStorageWriteLock)),
                () => value);

            Result = value;
            transaction.SetResult(Result);
        }

        private void SetStartTime_NeedsStorageWriteLock(DateTimeOffset value, ITaskUpdateTransaction transaction)
        {
            _instanceLogger.TraceMessageWithParameters(
                LoggerExtensions.GetCallerName(nameof(SetStartTime_NeedsStorageWriteLock)),
                () => value);

            StartTime = value;
            transaction.SetStartTime(value);
        }

        /// <summary>
        /// Order matters: rollback first, then waiting for child tasks, and only then the final
        /// Failed state, so Failed is stored only after all cleanup has run.
        /// </summary>
        private async Task HandleError_NeedsNoLock()
        {
            await RollbackAsync_NeedsNoLock();

            await WaitForChildTasks_NeedsNoLock();

            using (var transaction = AcquireStorageWriteLock())
            {
                GoToFailed_NeedsStorageWriteLock(transaction.Transaction);
            }
        }

        /// <summary>
        /// Follows the same order as the error path but ends in Cancelled. If rollback throws and
        /// exceptions are not ignored, the final state is never written and the task stays in
        /// StoppingToCancelled.
        /// </summary>
        private async Task HandleCancellation_NeedsNoLock()
        {
            _logger.Debug($"task={GetDebugInformation()}: The task has been cancelled, starting rollback");

            await RollbackAsync_NeedsNoLock();

            await WaitForChildTasks_NeedsNoLock();

            using (var transaction = AcquireStorageWriteLock())
            {
                GoToCancelled_NeedsStorageWriteLock(transaction.Transaction);
            }
        }

        /// <summary>
        /// Runs on resume for tasks loaded from storage. Only the two stopping states still have
        /// work to do; finished states need nothing. Any other state raises
        /// ArgumentOutOfRangeException, which faults Task.
        /// </summary>
        private async Task ResumeProc()
        {
            switch (State)
            {
                case TaskState.StoppingToFailed: await HandleError_NeedsNoLock(); break;
                case TaskState.StoppingToCancelled: await HandleCancellation_NeedsNoLock(); break;
                case TaskState.Completed:
                case TaskState.Cancelled:
                case TaskState.Failed: break;
                default: throw new ArgumentOutOfRangeException(nameof(State), State, null);
            }
        }

        private async Task<TaskInstance[]> WaitForChildTasks_NeedsNoLock()
        {
            TaskInstance[] childTasks;

            using (_taskManager.TaskManagerLock.ReadLock())
            {
                childTasks = _taskManager.GetChildTasks_NeedsReadLock(Id);
            }

            _logger.Debug($"task={GetDebugInformation()}: Waiting for the child tasks to complete");

            // Only children still queued or running are awaited; finished children are skipped. An
            // empty set completes at once. A faulted child makes this await throw.
            await Task.WhenAll(childTasks
                .Where(x => x.State.IsQueuedOrRunning())
                .Select(x => x.Task).ToArray());

            return childTasks;
        }

        private async Task RollbackAsync_NeedsNoLock()
        {
            var token = new TaskRollbackToken(this);

            _logger.Debug($"task={GetDebugInformation()}: Rollback has started");
            try
            {
                await Blueprint.PerformRollbackAsync(token);
            }
            catch (Exception exception) when (_ignoreRollbackExceptions)
            {
                _logger.Warn($"task={GetDebugInformation()}: Rollback failed with an unhandled exception, " +
                              $"exception='{exception}'");
            }
        }

        /// <summary>
        /// The storage transaction is opened before the task manager write lock is taken. Dispose
        /// in StorageWriteLocker then ends the transaction before it releases the lock.
        /// </summary>
        private StorageWriteLocker AcquireStorageWriteLock()
        {
            var transaction = _storage.UpdateTask(Id);
            var taskManagerLocker = _taskManager.TaskManagerLock.WriteLock();
            return new StorageWriteLocker(transaction, taskManagerLocker);
        }

        /// <summary>
        /// This overload only opens a storage transaction and takes no task manager lock; callers
        /// must already hold the write lock, as the names of its callers require.
        /// </summary>
        private ITaskUpdateTransaction UpgradeToStorageWriteLock() => _storage.UpdateTask(Id);

        /// <summary>
        /// Raises an upgradeable read lock that the caller already holds to a write lock, paired
        /// with a storage transaction.
        /// </summary>
        private StorageWriteLocker UpgradeToStorageWriteLock(UpgradeableReadLocker upgradeableReadLocker)
        {
            var transaction = _storage.UpdateTask(Id);
            var taskManagerLocker = upgradeableReadLocker.EnterWriteLock();
            return new StorageWriteLocker(transaction, taskManagerLocker);
        }

        /// <summary>
        /// Throws InvalidOperationException when the current state is not one of the given states,
        /// so each transition fails loudly when it is reached from an unexpected state.
        /// </summary>
        private void CheckState(params TaskState[] expectedStates)
        {
            if (!expectedStates.Contains(State))
            {
                var expectedStatesText = string.Join(", ", expectedStates.Select(x => $"'{x}'"));
                throw new InvalidOperationException($"The current state '{State}' doesn't fall " +
                                                    $"into the range of expected states {expectedStatesText}.");
            }
        }

        /// <summary>
        /// Bundles a storage update transaction with a task manager write lock so that one using
        /// block holds both.
        /// </summary>
        private class StorageWriteLocker : IDisposable
        {
            private readonly IDisposable _writeLocker;

            public ITaskUpdateTransaction Transaction { get; }

            public StorageWriteLocker(ITaskUpdateTransaction transaction, IDisposable writeLocker)
            {
                Transaction = transaction;
                _writeLocker = writeLocker;
            }

            /// <summary>
            /// The transaction is disposed first and the lock second, so the stored change is
            /// finished while the lock is still held.
            /// </summary>
            public void Dispose()
            {
                Transaction.Dispose();
                _writeLocker.Dispose();
            }
        }
    }
}
