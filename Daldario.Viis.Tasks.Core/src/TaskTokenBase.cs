/*
 * Gives blueprint code a way to report progress and stage for one task instance through its
 * _NeedsNoLock setters.
 */
namespace Daldario.Viis.Tasks.Core
{
    using System;
    using Daldario.Viis.Tasks.Interfaces;

    internal abstract class TaskTokenBase : ITaskToken
    {
        protected TaskInstance TaskInstance { get; }

        protected TaskTokenBase(TaskInstance taskInstance)
        {
            TaskInstance = taskInstance;
        }

        /// <summary>
        /// An unchanged value is ignored, so only real progress changes reach the instance.
        /// </summary>
        public void Report(int value)
        {
            if (TaskInstance.Progress == value)
            {
                return;
            }

            TaskInstance.SetProgress_NeedsNoLock(value);
        }

        public TaskInfo TaskInfo => TaskInstance.GetTaskInfo_NeedsNoLock();

        public void ReportStage(string stage)
        {
            TaskInstance.SetStage_NeedsNoLock(stage);
        }
    }
}
