/*
 * Wraps a job and, the first time its State getter sees a final state, swaps the wrapped job for a
 * snapshot of its name, state, progress, result and exception. Later reads then come from that
 * snapshot and no longer touch the underlying job. Only reading State triggers the swap, so
 * Progress, Result or Exception read before any State call still go to the live job.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class FreezeOnCompletionJob : IJob
    {
        /// <summary>
        /// Not readonly because the State getter replaces it with the snapshot.
        /// </summary>
        private IJob _wrappedJob;

        public FreezeOnCompletionJob(IJob activeJob)
        {
            _wrappedJob = activeJob;
        }

        public string Name => _wrappedJob.Name;

        public JobState State
        {
            get
            {
                var state = _wrappedJob.State;
                
                // The snapshot is taken right after the final state is read, so it holds the job's
                // values at that moment.
                if (IsCompletedJobState(state))
                    _wrappedJob = new FreezedCompletedJob(_wrappedJob);
                
                return state;
            }
        }

        public void Cancel() => _wrappedJob.Cancel();
        public int Progress => _wrappedJob.Progress;
        public IJob WaitCompletion()
        {
            _wrappedJob.WaitCompletion();
            return this;
        }
        public object Result => _wrappedJob.Result;
        public Exception Exception => _wrappedJob.Exception;

        private static bool IsCompletedJobState(JobState state) =>
            state == JobState.Completed
            || state == JobState.Terminated
            || state == JobState.Exception
            || state == JobState.CompletedWithWarnings;
        
        /// <summary>
        /// Immutable copy taken in its constructor; after it exists, Cancel throws and
        /// WaitCompletion returns at once without waiting.
        /// </summary>
        private class FreezedCompletedJob : IJob
        {
            public FreezedCompletedJob(IJob jobToFreeze)
            {
                Name = jobToFreeze.Name;
                State = jobToFreeze.State;
                Progress = jobToFreeze.Progress;
                // Result is kept for Completed and CompletedWithWarnings. It is dropped
                // for failed or terminated jobs.
                Result = State == JobState.Completed || State == JobState.CompletedWithWarnings ? jobToFreeze.Result : null;
                Exception = jobToFreeze.Exception;
            }

            public string Name { get; }
            public JobState State { get; }

            public void Cancel() => 
                throw new InvalidOperationException("Cannot cancel freezed job");
            
            public int Progress { get; }
            public IJob WaitCompletion() => this;
            public object Result { get; }
            public Exception Exception { get; }
        }
    }
}
