namespace Daldario.Viis.Tasks.Interfaces.Persistence
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a storage for persistent tasks.
    /// </summary>
    public interface ITasksDataProvider
    {
        /// <summary>
        /// Adds a new task by its ID.
        /// </summary>
        /// <param name="id">The task ID.</param>
        /// <param name="type">The task type.</param>
        /// <param name="parentTaskId">The parent task ID.</param>
        /// <param name="accessPolicy">The task access policy.</param>
        /// <param name="parameter">The task parameter.</param>
        /// <param name="data">The task data.</param>
        /// <param name="creationTime">The UTC time the task was created at.</param>
        /// <param name="lifetime">A time after which the completing task is automatically removed.</param>
        void AddTask(
            string id,
            string type,
            string parentTaskId,
            TaskAccessPolicy accessPolicy,
            object parameter,
            List<KeyValuePair<string, string>> data,
            DateTimeOffset creationTime,
            TimeSpan lifetime);

        /// <summary>
        /// Gets existing tasks.
        /// </summary>
        /// <returns>Existing tasks states.</returns>
        PersistentTaskInfo[] GetTasks();

        /// <summary>
        /// Tries to update an existing task by its ID.
        /// </summary>
        /// <param name="id">The task ID.</param>
        /// <returns>A transaction that commits changes to the task stored state.</returns>
        ITaskUpdateTransaction UpdateTask(string id);

        /// <summary>
        /// Tries to update data of an existing task by its ID.
        /// </summary>
        /// <param name="id">The task ID.</param>
        /// <returns>A transaction that commits changes to the task progress stored persistently.</returns>
        ITaskDataUpdateTransaction UpdateTaskData(string id);

        /// <summary>
        /// Removes an existing task by its ID.
        /// </summary>
        /// <param name="id">The task ID.</param>
        void RemoveTask(string id);
    }
}
