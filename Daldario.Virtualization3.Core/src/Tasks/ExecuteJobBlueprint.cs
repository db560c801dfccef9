/*
 * Runs a hypervisor job as a task: the job factory in the parameters is invoked, the job's
 * progress is relayed to the task, and a cancellation request on the task is passed to the job
 * while waiting for it. A successful run yields true, a DiagnosticsException becomes a task
 * failure, and rollback has nothing to undo.
 */
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.Viis.Tasks.Interfaces;

namespace Daldario.Virtualization3.Core.Tasks
{
    public class ExecuteJobBlueprint : TaskBlueprintBase<ExecuteJobBlueprint.ExecuteJobParameters, bool, ExecuteJobBlueprint.ExecuteJobRollbackInfo>
    {
        protected override Task<bool> InvokeAsyncCore(TaskExecutionToken<ExecuteJobParameters, ExecuteJobRollbackInfo> executionToken)
        {
            try
            {
                var job = executionToken.Parameter.Job();
                var progressToken = new ProgressToken();
                progressToken.ProgressChanged += (progress) =>
                {
                    executionToken.Report(progress);
                };
                job.SendProgressTo(progressToken, 500)
                    .WaitCompletion(() =>
                    {
                        if (executionToken.CancellationToken.IsCancellationRequested)
                        {
                            // The callback given to WaitCompletion only requests the job's
                            // cancellation; the wait itself continues until the job reports
                            // completion.
                            job.Cancel();
                        }
                    }, 1000)
                    .ThrowIfFailed();
                
                // Even when the job finished without reporting failure, a cancellation requested
                // during the wait ends the task with OperationCanceledException instead of
                // returning true.
                executionToken.CancellationToken.ThrowIfCancellationRequested();
                return Task.FromResult(true);
            }
            catch (DiagnosticsException e)
            {
                // Only DiagnosticsException is translated, its Problem mapped to the task error
                // code; any other exception propagates unchanged.
                throw new TaskFailedException(e.Problem.ToErrorCode(), e);
            }
        }

        protected override Task PerformRollbackAsyncCore(TaskRollbackToken<ExecuteJobRollbackInfo> rollbackToken)
        {
            // Running a job records no rollback state, so there is nothing to revert.
            return Task.CompletedTask;
        }

        public class ExecuteJobParameters
        {
            /// <summary>
            /// A factory rather than a job instance; it is called once per InvokeAsyncCore run.
            /// </summary>
            public Func<IJob> Job { get; set; }
        }

        [System.Xml.Serialization.XmlType("executeJobRollbackInfo")]
        public class ExecuteJobRollbackInfo
        { }
    }
}
