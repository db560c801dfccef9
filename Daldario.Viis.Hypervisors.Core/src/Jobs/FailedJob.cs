/*
 * A job that has already failed when created: it reports the Exception state with the given
 * exception, zero progress and no result, waiting returns at once, and Cancel always throws.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class FailedJob : IJob
    {
        public FailedJob(Exception exception)
        {
            Exception = exception;
        }

        public string Name => GetType().Name;
        public JobState State => JobState.Exception;
        public int Progress => 0;
        public IJob WaitCompletion() => this;
        public object Result => null;
        public Exception Exception { get; }

        public void Cancel() => 
            throw new InvalidOperationException(Name + ".Cancel is not supported for this job type");
    }
}
