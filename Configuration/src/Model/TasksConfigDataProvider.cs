/*
 * Holds task queue limits and task lifetimes; the lifetime and the storage check interval are
 * configured in minutes.
 */
using System;

namespace Configuration.Model
{
    public class TasksConfigDataProvider : ITasksConfigDataProvider
    {
        public uint MaxRunningTasksNumber { get; set; }

        public uint MaxQueuedTasksNumber { get; set; }

        public TimeSpan DefaultTaskLifetime { get; set; }

        public TimeSpan TaskStorageAgeCheckInterval { get; set; }
    }
}
