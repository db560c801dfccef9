using System;

namespace Configuration.Model
{
    /// <summary>
    /// Interface for task management configuration data.
    /// </summary>
    public interface ITasksConfigDataProvider
    {
        /// <summary>
        /// Gets or sets maximum simultaneously running task number.
        /// </summary>
        uint MaxRunningTasksNumber { get; set; }

        /// <summary>
        /// Gets or sets maximum task number in queue.
        /// </summary>
        uint MaxQueuedTasksNumber { get; set; }

        /// <summary>
        /// Gets or sets default task lifetime for task storage restoring in case of restart service.
        /// </summary>
        TimeSpan DefaultTaskLifetime { get; set; }

        /// <summary>
        /// Gets or sets interval for task storage age check.
        /// </summary>
        TimeSpan TaskStorageAgeCheckInterval { get; set; }
    }
}
