namespace Daldario.Viis.Tasks.Interfaces
{
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Task processing management.
    /// </summary>
    public interface ITaskManager
        : IInitializableService
    {
        /// <summary>
        /// Creates and starts processing a task.
        /// </summary>
        /// <typeparam name="T">The task blueprint type.</typeparam>
        /// <param name="accessPolicy">The task access policy.</param>
        /// <param name="parameter">The task parameter.</param>
        /// <param name="parentTaskId">The parent task ID.</param>
        /// <param name="lifetime">The time after which the completing task is automatically removed.</param>
        /// <param name="data">The task data.</param>
        /// <returns>The created task state.</returns>
        TaskInfo StartTask<T>(
            TaskAccessPolicy accessPolicy,
            object parameter,
            string parentTaskId = null,
            TimeSpan? lifetime = null,
            List<KeyValuePair<string, string>> data = null)
            where T : ITaskBlueprint;

        /// <summary>
        /// Creates a new task.
        /// </summary>
        /// <typeparam name="T">The task blueprint type.</typeparam>
        /// <param name="accessPolicy">The task access policy.</param>
        /// <param name="parameter">The task parameter.</param>
        /// <param name="parentTaskId">The parent task ID.</param>
        /// <param name="lifetime">The time after which the completing task is automatically removed.</param>
        /// <param name="data">The task data.</param>
        /// <returns>The created task state.</returns>
        TaskInfo CreateTask<T>(
            TaskAccessPolicy accessPolicy,
            object parameter,
            string parentTaskId = null,
            TimeSpan? lifetime = null,
            List<KeyValuePair<string, string>> data = null)
            where T : ITaskBlueprint;

        /// <summary>
        /// Starts processing a created task.
        /// </summary>
        /// <param name="id">The task ID.</param>
        /// <returns>The updated task state.</returns>
        TaskInfo StartTask(string id);

        /// <summary>
        /// Gets existing tasks.
        /// </summary>
        /// <param name="filterCriteria">The filter criteria.</param>
        /// <returns>Existing tasks.</returns>
        TaskInfo[] GetTasks(TasksFilterCriteria filterCriteria = default);

        /// <summary>
        /// Gets an existing task.
        /// </summary>
        /// <param name="id">The task ID.</param>
        /// <returns>The task state.</returns>
        TaskInfo GetTask(string id);

        /// <summary>
        /// Tries to get an existing task.
        /// </summary>
        /// <param name="id">The task ID.</param>
        /// <param name="taskInfo">The existing task state.</param>
        /// <returns><see langword="true"/> if the task exists; otherwise <see langword="false"/>.</returns>
        bool TryGetTask(string id, out TaskInfo taskInfo);

        /// <summary>
        ///Gracefully stops task processing.
        /// </summary>
        /// <param name="id">The task ID.</param>
        Task CancelTaskAsync(string id);

        /// <summary>
        /// Waits until task processing is completed.
        /// </summary>
        /// <param name="id">The task ID.</param>
        Task WaitCompletion(string id);
    }
}
