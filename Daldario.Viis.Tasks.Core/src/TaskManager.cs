/*
 * Keeps an in-memory registry of task instances keyed by id, backed by a persistent store, and
 * decides when queued tasks may run. Public calls take TaskManagerLock, check initialization, then
 * call private helpers suffixed _NeedsWriteLock or _NeedsReadLock, which assume the caller already
 * holds the lock. CreateTask builds and saves a task, StartTask requires it to be in state Created
 * and moves it to a FIFO queue, and ScheduleNextTask_NeedsWriteLock starts queued tasks while the
 * running limit allows. Initialize must run first: it rebuilds tasks from storage and starts a
 * periodic pass that deletes finished root tasks whose lifetime has expired, and Stop cancels that
 * pass.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.Viis.Tasks.Interfaces.Extensions;
using Daldario.Viis.Tasks.Interfaces.Persistence;
using Daldario.VIIS.Utils;
using Daldario.Synchronization;
using Daldario.Synchronization.Extensions;

namespace Daldario.Viis.Tasks.Core
{
    /// <summary>
    /// Управляет жизненным циклом асинхронных операций
    /// </summary>
    [ServiceLogTarget]
    [SvmManagementLogTarget]
    public sealed class TaskManager : ITaskManager, IInitializableService
    {
        private readonly ITaskBlueprintContainer _taskBlueprintContainer;
        private readonly ITaskBlueprintInstantiator _taskBlueprintInstantiator;
        private readonly ITasksDataProvider _storage;
        /// <summary>
        /// Upper bound used by ScheduleNextTask_NeedsWriteLock; an executing parent that has an
        /// executing child is not counted against it.
        /// </summary>
        private readonly uint _maxRunningTasksNumber;
        /// <summary>
        /// Compared in CreateTask with the current queue length, which still includes entries whose
        /// state changed after they were queued until the scheduler dequeues them.
        /// </summary>
        private readonly uint _maxQueuedTasksNumber;
        private readonly bool _ignoreRollbackExceptions;
        /// <summary>
        /// Used when CreateTask gets no lifetime; the cleanup pass measures a lifetime from the
        /// task's last state change, not from its creation.
        /// </summary>
        private readonly TimeSpan _defaultTaskLifetime;
        /// <summary>
        /// Period of the background cleanup started in Initialize.
        /// </summary>
        private readonly TimeSpan _removeOldTasksInterval;
        private readonly IComponentLogger _logger;

        /// <summary>
        /// FIFO of tasks moved to Queued; entries leave only through
        /// ScheduleNextTask_NeedsWriteLock, which drops any that are no longer Queued.
        /// </summary>
        private readonly Queue<TaskInstance> _tasksQueue = new Queue<TaskInstance>();
        /// <summary>
        /// All known tasks, roots and children alike, keyed by id with the default case-sensitive
        /// comparison; entries are removed only by the cleanup pass.
        /// </summary>
        private readonly Dictionary<string, TaskInstance> _tasks = new Dictionary<string, TaskInstance>();

        private Task? _removeOldTasksTask;
        /// <summary>
        /// Stop sets this to null and Initialize recreates it, so it is non-null from Initialize
        /// until Stop.
        /// </summary>
        private CancellationTokenSource? _removeOldTasksTaskCancellationTokenSource = new();

        /// <summary>
        /// Индикация того, инициализирован ли объект. Инициализация объекта является необходимым первым шагом перед его
        /// использованием.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public TaskManager(
            ITaskBlueprintContainer taskBlueprintContainer,
            ITaskBlueprintInstantiator taskBlueprintInstantiator,
            ITasksDataProvider storage,
            IComponentLogger parentLogger,
            uint maxRunningTasksNumber,
            uint maxQueuedTasksNumber,
            bool ignoreRollbackExceptions,
            TimeSpan defaultTaskLifetime,
            TimeSpan removeOldTasksInterval)
        {
            _taskBlueprintContainer = taskBlueprintContainer;
            _taskBlueprintInstantiator = taskBlueprintInstantiator;
            _storage = storage;
            _logger = parentLogger.CreateChildLogger(GetType());
            _maxRunningTasksNumber = maxRunningTasksNumber;
            _maxQueuedTasksNumber = maxQueuedTasksNumber;
            _ignoreRollbackExceptions = ignoreRollbackExceptions;
            _defaultTaskLifetime = defaultTaskLifetime;
            _removeOldTasksInterval = removeOldTasksInterval;
        }

        /// <summary>
        /// Guards _tasks, _tasksQueue and IsInitialized. Members suffixed _NeedsReadLock or
        /// _NeedsWriteLock expect the caller to hold it in that mode; _NeedsNoLock members are
        /// called without it.
        /// </summary>
        internal ReaderWriterLockSlim TaskManagerLock { get; } = new();

        /// <inheritdoc cref="IInitializableService.Initialize"/>
        public void Initialize()
        {
            // The write lock makes the check and the later set of IsInitialized one step, so a
            // concurrent second call returns without restoring tasks twice.
            using var _ = TaskManagerLock.WriteLock();

            if (IsInitialized)
            {
                return;
            }

            // Restoring looks up blueprints by stored type name, so the container must be ready
            // before anything is rebuilt.
            if (!_taskBlueprintContainer.IsInitialized)
            {
                _logger.Error($"Cannot start {GetType()} service: " +
                    $"{nameof(ITaskBlueprintContainer)} is not started yet");

                throw new ServiceNotStartedYetException(nameof(ITaskBlueprintContainer));
            }

            // Runs before IsInitialized is set; if a stored task names an unknown blueprint type
            // it throws, leaving the service uninitialized and no cleanup started.
            RestorePersistedTasks_NeedsWriteLock();
            _removeOldTasksTaskCancellationTokenSource ??= new();
            // The cleanup delegate takes the write lock itself, which is why it is a _NeedsNoLock
            // member.
            _removeOldTasksTask = StaticPeriodicTask.Run(
                RemoveOldTasks_NeedsNoLock,
                _removeOldTasksInterval,
                _removeOldTasksTaskCancellationTokenSource!.Token,
                _logger);

            IsInitialized = true;
        }

        /// <inheritdoc cref="ITaskManager.StartTask{T}"/>
        public TaskInfo StartTask<T>(
                TaskAccessPolicy accessPolicy,
                object parameter,
                string? parentTaskId = null,
                TimeSpan? lifetime = null,
                List<KeyValuePair<string, string>>? data = null)
            where T : ITaskBlueprint
        {
            // Create and start take the lock separately, so between them the task is already
            // listed by GetTasks in its created state.
            var taskInfo = CreateTask<T>(accessPolicy, parameter, parentTaskId, lifetime, data);
            return StartTask(taskInfo.Id);
        }

        /// <inheritdoc cref="ITaskManager.CreateTask{T}"/>
        public TaskInfo CreateTask<T>(
                TaskAccessPolicy accessPolicy,
                object parameter,
                string? parentTaskId = null,
                TimeSpan? lifetime = null,
                List<KeyValuePair<string, string>>? data = null)
            where T : ITaskBlueprint
        {
            string typeName = typeof(T).FullName;
            TraceCallWithParameters(LoggerExtensions.GetCallerName(nameof(CreateTask)), () => typeName,
                () => accessPolicy, () => parameter, () => parentTaskId);

            using var _ = TaskManagerLock.WriteLock();

            ThrowIfNotInitialized();

            // Example: with a limit of 10 and 10 entries queued, 11 > 10 throws; with 9 queued the
            // task is created. A limit of 0 rejects every creation. Tasks created but never
            // started are not counted.
            if (_tasksQueue.Count + 1 > _maxQueuedTasksNumber)
            {
                throw new QueuedTasksNumberLimitReachedException();
            }

            // An unknown blueprint type throws before anything is created or stored.
            if (!_taskBlueprintContainer.TryGetBlueprint<T>(out var blueprintRegistration))
            {
                throw new InvalidOperationException($"The blueprint type '{typeof(T).FullName}' was not found.");
            }

            // A new GUID in its default string form keys both _tasks and the stored record.
            string id = Guid.NewGuid().ToString();

            // create
            var taskInstance = CreateTask_NeedsWriteLock(
                id,
                blueprintRegistration,
                accessPolicy,
                lifetime ?? _defaultTaskLifetime,
                parameter,
                parentTaskId,
                data);

            // save
            _storage.AddTask(
                id,
                taskInstance.BlueprintRegistration.Name,
                parentTaskId,
                accessPolicy,
                parameter,
                data,
                taskInstance.CreationTime,
                taskInstance.Lifetime);

            // The info is read while the write lock is still held, which also satisfies the
            // read-lock requirement.
            return taskInstance.GetTaskInfo_NeedsReadLock();
        }

        /// <inheritdoc cref="ITaskManager.StartTask(string)"/>
        public TaskInfo StartTask(string id)
        {
            TraceCallWithParameters(LoggerExtensions.GetCallerName(nameof(StartTask)), () => id);

            using var _ = TaskManagerLock.WriteLock();

            ThrowIfNotInitialized();

            // Throws TaskNotFoundException for an unknown id; EnqueueTask then rejects any task
            // not in state Created, so starting the same id twice throws the second time.
            var taskInstance = GetTaskInstance_NeedsReadLock(id);
            EnqueueTask_NeedsWriteLock(taskInstance);

            return taskInstance.GetTaskInfo_NeedsReadLock();
        }

        /// <inheritdoc cref="ITaskManager.GetTasks"/>
        public TaskInfo[] GetTasks(TasksFilterCriteria filterCriteria = default)
        {
            // A shared read lock lets several callers list tasks at once.
            using var _ = TaskManagerLock.ReadLock();

            ThrowIfNotInitialized();

            return _tasks.Values
                .Where(x =>
                {
                    // Each criterion left null is skipped, so the default filter returns every
                    // task; CreatedFromTime is inclusive and Type must equal the blueprint
                    // registration name exactly.
                    if (filterCriteria.States != null && !filterCriteria.States.Contains(x.State))
                        return false;

                    if (filterCriteria.CreatedFromTime != null && x.CreationTime < filterCriteria.CreatedFromTime)
                        return false;

                    if (filterCriteria.Type != null && x.BlueprintRegistration.Name != filterCriteria.Type)
                        return false;

                    return true;
                })
                .Select(x => x.GetTaskInfo_NeedsReadLock())
                .ToArray();
        }

        /// <inheritdoc cref="ITaskManager.GetTask"/>
        public TaskInfo GetTask(string id)
        {
            using var _ = TaskManagerLock.ReadLock();

            ThrowIfNotInitialized();

            var taskInstance = GetTaskInstance_NeedsReadLock(id);
            return taskInstance.GetTaskInfo_NeedsReadLock();
        }

        /// <inheritdoc cref="ITaskManager.TryGetTask"/>
        public bool TryGetTask(string id, [MaybeNullWhen(false)] out TaskInfo taskInfo)
        {
            using var _ = TaskManagerLock.ReadLock();

            ThrowIfNotInitialized();

            if (TryGetTaskInstance_NeedsReadLock(id, out var taskInstance))
            {
                taskInfo = taskInstance!.GetTaskInfo_NeedsReadLock();
                return true;
            }

            taskInfo = null;
            return false;
        }

        /// <inheritdoc cref="ITaskManager.CancelTaskAsync"/>
        public async Task CancelTaskAsync(string id)
        {
            TraceCallWithParameters(LoggerExtensions.GetCallerName(nameof(CancelTaskAsync)), () => id);

            TaskInstance? taskInstance;
            using (TaskManagerLock.ReadLock())
            {
                ThrowIfNotInitialized();
                // A task removed by the cleanup pass in the meantime yields TaskNotFoundException.
                taskInstance = GetTaskInstance_NeedsReadLock(id);
            }

            // should not wait for completion while inside manager's lock
            await taskInstance.CancelAsync_NeedsNoLock();
        }

        /// <inheritdoc cref="ITaskManager.WaitCompletion"/>
        public async Task WaitCompletion(string id)
        {
            TaskInstance taskInstance;
            // Polls every 500 ms, fetching the task again on each pass, until its state is neither
            // queued nor running. The first delay happens even for a task that has already
            // finished, and the call throws TaskNotFoundException if cleanup removes the task
            // during the wait.
            do
            {
                using (TaskManagerLock.ReadLock())
                {
                    ThrowIfNotInitialized();

                    taskInstance = GetTaskInstance_NeedsReadLock(id);
                }

                // The delay runs outside the lock, so waiting never holds up writers.
                await Task.Delay(500);
            } while (taskInstance.State.IsQueuedOrRunning());
        }

        /// <summary>
        /// Останавливает внутренние фоновые процессы и переводит сервис в состояние <see cref="IsInitialized"/> = false.
        /// </summary>
        public void Stop()
        {
            CancellationTokenSource? cancellationTokenSource;
            Task? removeOldTasksTask;
            using (TaskManagerLock.WriteLock())
            {
                // Once stopped, the token source is null; Initialize creates a new one.
                if (!IsInitialized)
                {
                    return;
                }

                // The source and the task are copied out under the lock so the wait below can
                // happen after the lock is released.
                cancellationTokenSource = _removeOldTasksTaskCancellationTokenSource;
                removeOldTasksTask = _removeOldTasksTask;
                _removeOldTasksTaskCancellationTokenSource = null;
                cancellationTokenSource?.Cancel();

                IsInitialized = false;
            }

            // The wait is outside the write lock because a cleanup pass in progress may be blocked
            // acquiring that same lock; waiting while holding it would deadlock.
            if (cancellationTokenSource != null)
            {
                // do not use _removeOldTasksTask.Wait() due to .net framework version of synchronization library
                removeOldTasksTask!.GetAwaiter().GetResult();
                // Disposed only after the cleanup task has completed.
                cancellationTokenSource.Dispose();
                removeOldTasksTask!.Dispose();
            }
        }

        /// <summary>
        /// Starts queued tasks in FIFO order while the running count stays below
        /// _maxRunningTasksNumber. The count is recomputed on each pass and includes executing
        /// tasks except those with an executing child, so a parent waiting on its children leaves
        /// the slot to them. Example: limit 2 with parent P and its child C both executing counts
        /// 1, so one more queued task is started.
        /// </summary>
        internal void ScheduleNextTask_NeedsWriteLock()
        {
            while (_tasksQueue.Any())
            {
                // Each executing task triggers a scan of all tasks for its children, so this count
                // costs time proportional to the square of the number of tasks.
                int runningTasksCount = _tasks.Values.Count(x => x.State.IsExecuting() &&
                    !GetChildTasks_NeedsReadLock(x.Id).Any(child => child.State.IsExecuting()));

                _logger.Trace($"Number of running tasks with exclude parents: {runningTasksCount}");

                // Returning leaves the remaining entries queued for a later call.
                if (runningTasksCount >= _maxRunningTasksNumber)
                {
                    _logger.Trace("The maximum number of running tasks has been reached");
                    return;
                }

                var nextTask = _tasksQueue.Dequeue();
                _logger.Trace($"Picked a task from the queue: {nextTask.GetDebugInformation()}");

                // Entries whose state changed while they waited are dropped from the queue without
                // being started.
                if (nextTask.State != TaskState.Queued)
                {
                    _logger.Trace($"The task state is not queued, skipping");
                    continue;
                }

                nextTask.Start_NeedsWriteLock();
            }
        }

        /// <summary>
        /// Yields every descendant: direct children first, then each child's own descendants
        /// recursively. The parent itself is not in the sequence, and evaluation is lazy, so
        /// callers materialize it while holding the lock.
        /// </summary>
        internal static IEnumerable<TaskInstance> GetSelfAndDescendants(TaskInstance parent)
        {
            return parent.ChildTaskInstances
                .Concat(parent.ChildTaskInstances.SelectMany(GetSelfAndDescendants));
        }

        /// <summary>
        /// Scans all tasks and matches ParentId case-insensitively; a null ParentId never matches a
        /// non-null id.
        /// </summary>
        internal TaskInstance[] GetChildTasks_NeedsReadLock(string taskId) => _tasks.Values
            .Where(x => string.Equals(x.ParentId, taskId, StringComparison.OrdinalIgnoreCase))
            .ToArray();

        internal void RemoveOldTasks_NeedsNoLock()
        {
            using var _ = TaskManagerLock.WriteLock();
            var timeNow = DateTimeOffset.UtcNow;

            // Candidates are finished root tasks whose last state change is older than their
            // lifetime; a task finished at time T with a lifetime of 1 h qualifies once now passes
            // T + 1 h. The matches are copied into a new dictionary first, so removing entries
            // from _tasks inside the loop does not disturb the enumeration.
            foreach (var candidate in _tasks
                .Where(x => x.Value.ParentId == null &&
                    x.Value.State.HasFinished() &&
                    x.Value.StateChangeTime + x.Value.Lifetime < timeNow)
                .ToDictionary(x => x.Key, x => x.Value).Values)
            {
                var taskTree = GetSelfAndDescendants(candidate).ToList();
                // A tree with any unfinished descendant is kept whole and checked again on the
                // next pass.
                if (taskTree.All(x => x.State.HasFinished()))
                {
                    // The root and then each descendant are deleted one by one; a failed delete is
                    // logged and the remaining deletes still run.
                    DeleteTask_NeedsWriteLock_NoThrow(candidate.Id, _logger);

                    foreach (var children in taskTree)
                    {
                        DeleteTask_NeedsWriteLock_NoThrow(children.Id, _logger);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds instances from stored records, starting from records with a null or empty
        /// parent id and reaching children through the id map built below.
        /// </summary>
        private void RestorePersistedTasks_NeedsWriteLock()
        {
            var taskInfos = _storage.GetTasks();

            _logger.Trace($"RestorePersistedTasks(): " +
                $"obtained {taskInfos.Length} task infos");

            // restore parents before children
            var parentTaskInfos = taskInfos
                .Where(x => string.IsNullOrEmpty(x.ParentTaskId));

            // store children
            var taskIdToChildren = taskInfos
                .ToDictionary(parent => parent.Id, parent => taskInfos.Where(child =>
                    string.Equals(parent.Id, child.ParentTaskId)));

            // Each root call restores its whole subtree recursively. The ToDictionary above throws
            // on a duplicate stored id, and each child list is a lazy query over all records.
            foreach (var parentTaskInfo in parentTaskInfos)
            {
                RestoreTask_NeedsWriteLock(parentTaskInfo, taskIdToChildren);
            }
        }

        private void EnqueueTask_NeedsWriteLock(
            TaskInstance taskInstance)
        {
            TraceCallWithParameters(LoggerExtensions.GetCallerName(nameof(EnqueueTask_NeedsWriteLock)),
                () => taskInstance);

            // Only a task still in state Created may be queued, which rejects starting a task that
            // was already queued or run.
            if (taskInstance.State != TaskState.Created)
            {
                throw new ArgumentException($"The task state is '{taskInstance.State}' " +
                    $"must be '{nameof(TaskState.Created)}'.");
            }

            taskInstance.GoToQueued_NeedsWriteLock();
            _tasksQueue.Enqueue(taskInstance);

            // Scheduling right away may start this task immediately if the running limit allows.
            ScheduleNextTask_NeedsWriteLock();
        }

        /// <summary>
        /// Children are restored depth-first before their parent, so each child is registered in
        /// _tasks and resumed before the parent instance exists; the parent then receives the
        /// finished child list.
        /// </summary>
        private TaskInstance RestoreTask_NeedsWriteLock(
            PersistentTaskInfo persistentTaskInfo,
            IDictionary<string, IEnumerable<PersistentTaskInfo>> taskIdToChildren)
        {
            // An unknown type throws and aborts the whole restore, and with it Initialize.
            if (!_taskBlueprintContainer.TryGetBlueprint(persistentTaskInfo.Type, out var taskBlueprintRegistration))
            {
                throw new InvalidOperationException($"The blueprint type '{persistentTaskInfo.Type}' was not found.");
            }

            var childTaskInstances = new List<TaskInstance>();
            if (taskIdToChildren.TryGetValue(persistentTaskInfo.Id, out var children))
            {
                foreach (var childTaskInfo in children)
                {
                    childTaskInstances.Add(RestoreTask_NeedsWriteLock(childTaskInfo, taskIdToChildren));
                }
            }

            // Work that was in progress cannot continue after a restart, so any state before
            // stopping becomes StoppingToFailed with an interruption error, and resume rolls it
            // back. Stopping and final states keep their stored error.
            var (persistedState, persistedErrorInfo) = persistentTaskInfo.State switch
            {
                TaskState.Created or TaskState.Queued or TaskState.Running or TaskState.Starting
                    => (TaskState.StoppingToFailed, TaskErrorInfo.CreateForInterruption()),
                TaskState.Completed or TaskState.StoppingToFailed or TaskState.Cancelled or TaskState.Failed
                    or TaskState.StoppingToCancelled
                        => (
                            persistentTaskInfo.State,
                            persistentTaskInfo.ErrorInfo is null
                                ? null
                                : new TaskErrorInfo(
                                    persistentTaskInfo.ErrorInfo.Code,
                                    persistentTaskInfo.ErrorInfo.Title,
                                    persistentTaskInfo.ErrorInfo.Detail)),
                _ => throw new ArgumentOutOfRangeException()
            };

            // Each restored task gets its own blueprint object.
            var taskBlueprint = _taskBlueprintInstantiator.Instantiate(taskBlueprintRegistration);

            var taskInstance = TaskInstance.CreateExisting_NeedsWriteLock(
                persistentTaskInfo.Id,
                persistentTaskInfo.ParentTaskId,
                taskBlueprint,
                taskBlueprintRegistration,
                persistentTaskInfo.AccessPolicy,
                persistentTaskInfo.Lifetime,
                persistentTaskInfo.Parameter,
                persistedState,
                persistentTaskInfo.Stage,
                persistentTaskInfo.Progress,
                persistentTaskInfo.CreationTime,
                persistentTaskInfo.ProgressChangeTime,
                persistentTaskInfo.StateChangeTime,
                persistentTaskInfo.StartTime,
                persistedErrorInfo,
                persistentTaskInfo.RollbackInfo,
                persistentTaskInfo.Result,
                persistentTaskInfo.Data,
                this,
                _storage,
                _logger,
                _ignoreRollbackExceptions
                );

            taskInstance.ChildTaskInstances.AddRange(childTaskInstances);
            // Indexer assignment overwrites an existing entry with the same id rather than
            // throwing.
            _tasks[persistentTaskInfo.Id] = taskInstance;
            // Resumed only after it is registered and has its children attached.
            taskInstance.Resume_NeedsNoLock();

            return taskInstance;
        }

        private TaskInstance CreateTask_NeedsWriteLock(
            string id,
            TaskBlueprintRegistration blueprintRegistration,
            TaskAccessPolicy accessPolicy,
            TimeSpan lifetime,
            object parameter,
            string? parentTaskId = null,
            List<KeyValuePair<string, string>>? data = null)
        {
            TraceCallWithParameters(LoggerExtensions.GetCallerName(nameof(CreateTask_NeedsWriteLock)), () => id,
                () => blueprintRegistration, () => accessPolicy, () => parameter, () => parentTaskId);

            var taskBlueprint = _taskBlueprintInstantiator.Instantiate(blueprintRegistration)!;

            // An unknown parentTaskId throws TaskNotFoundException after the blueprint is
            // instantiated but before anything is registered.
            var parentTaskInstance = parentTaskId != null ? GetTaskInstance_NeedsReadLock(parentTaskId) : null;

            var taskInstance = TaskInstance.CreateNew_NeedsWriteLock(
                id,
                parentTaskId,
                taskBlueprint,
                blueprintRegistration,
                accessPolicy,
                lifetime,
                parameter,
                this,
                _storage,
                _logger,
                data,
                _ignoreRollbackExceptions);

            // Linking to the parent makes the child part of the tree that the cleanup pass walks;
            // _tasks makes it reachable by id.
            parentTaskInstance?.ChildTaskInstances.Add(taskInstance);
            _tasks[id] = taskInstance;

            return taskInstance;
        }

        private TaskInstance GetTaskInstance_NeedsReadLock(string id)
        {
            if (!TryGetTaskInstance_NeedsReadLock(id, out var taskInstance))
            {
                throw new TaskNotFoundException(id, null);
            }

            return taskInstance!;
        }

        private bool TryGetTaskInstance_NeedsReadLock(string id, out TaskInstance? taskInstance)
        {
            return _tasks.TryGetValue(id, out taskInstance);
        }

        /// <summary>
        /// Removes the record from storage first, then from memory; if storage throws, the task
        /// stays in _tasks and the error is only logged, so the cleanup pass continues.
        /// </summary>
        private void DeleteTask_NeedsWriteLock_NoThrow(string id, IComponentLogger logger)
        {
            try
            {
                TraceCallWithParameters(LoggerExtensions.GetCallerName(nameof(DeleteTask_NeedsWriteLock_NoThrow)),
                    () => id);

                _storage.RemoveTask(id);
                _tasks.Remove(id);
            }
            catch (Exception e)
            {
                logger.Error(e, $"{nameof(DeleteTask_NeedsWriteLock_NoThrow)}: " +
                    $"cannot delete task with id {id}");
            }
        }

        private void TraceCallWithParameters(string callerName,
            params Expression<Func<object?>>[] parameterExpressions)
        {
            _logger.TraceMessageWithParameters(callerName + "():", parameterExpressions);
        }

        /// <summary>
        /// Every public accessor calls this after taking the lock, so it sees the current
        /// IsInitialized value.
        /// </summary>
        private void ThrowIfNotInitialized()
        {
            if (!IsInitialized)
            {
                throw new ServiceNotStartedYetException(GetType().Name);
            }
        }
    }
}
