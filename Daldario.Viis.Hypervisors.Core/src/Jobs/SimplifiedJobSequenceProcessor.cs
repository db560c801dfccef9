/*
 * Runs startable jobs strictly in order inside one background TaskJob, starting each one, waiting
 * for it, and stopping at the first failure or cancellation. Every IJob member forwards to that
 * TaskJob, so its state, exception and progress are those of the sequence as a whole.
 */
using System.Collections.Generic;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core.Extensions;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class SimplifiedJobSequenceProcessor : IStartableJob
    {
        private readonly IStartableJob _jobSequenceProcessingJob;
        
        public static SimplifiedJobSequenceProcessor CreateNew(IEnumerable<IStartableJob> jobsToProcess) 
            => new SimplifiedJobSequenceProcessor(jobsToProcess);
        
        public static SimplifiedJobSequenceProcessor StartNew(IEnumerable<IStartableJob> jobsToProcess)
        {
            var simplifiedJobSequenceProcessor = CreateNew(jobsToProcess);
            simplifiedJobSequenceProcessor.Start();
            return simplifiedJobSequenceProcessor;
        }

        private SimplifiedJobSequenceProcessor(IEnumerable<IStartableJob> jobsToProcess)
        {
            // The sequence is enumerated only when the task runs, not at construction.
            _jobSequenceProcessingJob = new TaskJob("Job sequence processing", (progressToken, cancellationToken) =>
            {
                jobsToProcess.ForEach(jobToProcess =>
                {
                    jobToProcess.Start().HandleCancellationRequestFrom(cancellationToken).WaitCompletion();

                    // ExceptionDispatchInfo rethrows the job's exception with its original stack
                    // trace; this ends the loop and makes the outer TaskJob store it as the
                    // sequence's exception.
                    if (jobToProcess.IsFailed())
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(jobToProcess.Exception).Throw();

                    // Checked after each job, so a cancel stops the sequence before the next job
                    // is started.
                    cancellationToken.PerformCancellationIfRequested();
                });
            });
        }

        public string Name => _jobSequenceProcessingJob.Name;
        public JobState State => _jobSequenceProcessingJob.State;
        public void Cancel() => _jobSequenceProcessingJob.Cancel();
        public int Progress => _jobSequenceProcessingJob.Progress;
        public IJob WaitCompletion() => _jobSequenceProcessingJob.WaitCompletion();
        public object Result => _jobSequenceProcessingJob.Result;
        public System.Exception Exception => _jobSequenceProcessingJob.Exception;
        /// <summary>
        /// Start and WaitCompletion return the inner TaskJob, not this processor.
        /// </summary>
        public IJob Start() => _jobSequenceProcessingJob.Start();
    }
}
