/*
 * Implements the task storage contract without keeping anything: added tasks are dropped, reads
 * return no tasks, and each update call hands back a new transaction whose setters and Dispose do
 * nothing. Callers can run their usual update-then-dispose sequence against it, but nothing
 * written can be read back later.
 */
namespace Daldario.Viis.Tasks.Interfaces.Persistence
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a storage for persistent tasks that do nothing.
    /// </summary>
    public class StubTaskStorage
        : ITasksDataProvider
    {
        /// <summary>
        /// Every setter ignores its arguments, so stage, progress, state, result and error changes
        /// made through it are lost.
        /// </summary>
        private class TaskUpdateTransaction
            : ITaskUpdateTransaction
        {
            public void Dispose() { }
            public void SetStage(string stage, DateTimeOffset changeTime) { }
            public void SetProgress(int progress, DateTimeOffset changeTime) { }
            public void SetRollbackInfo(object rollbackInfo) { }
            public void SetResult(object result) { }
            public void SetState(TaskState state, DateTimeOffset changeTime) { }
            public void SetErrorInfo(PersistentTaskErrorInfo errorInfo) { }
            public void SetStartTime(DateTimeOffset startTime) { }
        }

        private class TaskDataUpdateTransaction
            : ITaskDataUpdateTransaction
        {
            public void Dispose() { }
            public void SetData(List<KeyValuePair<string, string>> data) { }
        }

        /// <inheritdoc />
        public void AddTask(
            string id,
            string type,
            string parentTaskId,
            TaskAccessPolicy accessPolicy,
            object parameter,
            List<KeyValuePair<string, string>> data,
            DateTimeOffset creationTime,
            TimeSpan lifetime) { }

        /// <inheritdoc />
        public PersistentTaskInfo[] GetTasks()
        {
            // An empty array rather than null lets callers enumerate the result directly; tasks
            // passed to AddTask never appear here.
            return Array.Empty<PersistentTaskInfo>();
        }

        /// <inheritdoc />
        public ITaskUpdateTransaction UpdateTask(string id)
        {
            // A new transaction comes back for any id, even one never added, so no lookup can
            // fail.
            return new TaskUpdateTransaction();
        }

        /// <inheritdoc />
        public ITaskDataUpdateTransaction UpdateTaskData(string id)
        {
            return new TaskDataUpdateTransaction();
        }

        /// <inheritdoc />
        public virtual void RemoveTask(string id) { }
    }
}
