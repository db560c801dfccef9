/*
 * Gives running task code the owning TaskInstance's parameter and cancellation token, and passes
 * rollback info and task-data edits on to that instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Daldario.Viis.Tasks.Interfaces;

namespace Daldario.Viis.Tasks.Core
{
    internal class TaskExecutionToken : TaskTokenBase, ITaskExecutionToken
    {
        public TaskExecutionToken(TaskInstance taskInstance)
            : base(taskInstance)
        {
        }

        public object Parameter => TaskInstance.Parameter;

        public CancellationToken CancellationToken => TaskInstance.CancellationToken;

        public void SetRollbackInfo(object rollbackInfo)
        {
            // Null is rejected before the instance is touched, so this method can never store null
            // rollback info.
            if (rollbackInfo == null)
            {
                throw new ArgumentNullException(nameof(rollbackInfo));
            }

            TaskInstance.SetRollbackInfo_NeedsNoLock(rollbackInfo);
        }

        public void UpdateTaskData(Action<List<KeyValuePair<string, string>>> updateAction)
        {
            TaskInstance.UpdateTaskData(updateAction);
        }
    }
}
