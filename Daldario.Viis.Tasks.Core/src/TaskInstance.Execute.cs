using System;
using System.Linq;
using System.Threading.Tasks;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Extensions;

namespace Daldario.Viis.Tasks.Core
{
    internal partial class TaskInstance
    {
        /// <summary>
        /// Body of a new task, run once Start_NeedsWriteLock has moved it to Starting: moves it to
        /// Running, invokes the blueprint and waits for its child tasks. It then ends Completed, or
        /// goes to StoppingToFailed (blueprint exception or a failed child) or, when cancelled
        /// meanwhile, stays StoppingToCancelled, and finishes through rollback.
        /// </summary>
        private async Task Execute_NeedsNoLock()
        {
            object? result = null;
            Exception? error = null;
            TaskInstance[] childTasks = Array.Empty<TaskInstance>();

            try
            {
                bool running;
                using (var transaction = AcquireStorageWriteLock())
                {
                    // A task cancelled while starting is already StoppingToCancelled and never runs.
                    running = State == TaskState.Starting;
                    if (running)
                        GoToRunning_NeedsStorageWriteLock(transaction.Transaction);
                }

                if (running)
                {
                    _logger.Debug($"task={GetDebugInformation()}: Execution has started");
                    result = await Blueprint.InvokeAsync(new TaskExecutionToken(this));
                    childTasks = await WaitForChildTasks_NeedsNoLock();
                }
            }
            catch (Exception exception)
            {
                error = exception;
            }

            bool cancelled;
            using (var transaction = AcquireStorageWriteLock())
            {
                // A cancel request wins over the outcome of the body, whatever it was.
                cancelled = State == TaskState.StoppingToCancelled;
                var failedTasks = childTasks.Where(x => x.State.IsFailed()).ToArray();

                if (cancelled)
                    _logger.Debug($"task={GetDebugInformation()}: Execution has stopped on cancellation");
                else if (error != null)
                    GoToStoppingToFailedWithExecutionError_NeedsStorageWriteLock(error, transaction.Transaction);
                else if (failedTasks.Any())
                    GoToStoppingToFailedWithChildTasksFailed_NeedsStorageWriteLock(failedTasks, transaction.Transaction);
                else
                {
                    GoToCompleted_NeedsStorageWriteLock(result, transaction.Transaction);
                    return;
                }
            }

            if (cancelled)
                await HandleCancellation_NeedsNoLock();
            else
                await HandleError_NeedsNoLock();
        }
    }
}
