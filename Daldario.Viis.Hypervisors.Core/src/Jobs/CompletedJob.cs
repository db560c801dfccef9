/*
 * A job that is already finished when created, for places that need an IJob although the work is
 * done: it reports Completed at 100 percent, waiting returns at once, and Cancel always throws.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class CompletedJob : IJob
    {
        public CompletedJob()
        {
        }

        public CompletedJob(object result)
        {
            Result = result;
        }

        /// <summary>
        /// The name comes from the runtime type, so a subclass reports its own type name.
        /// </summary>
        public string Name => GetType().Name;
        public JobState State => JobState.Completed;
        public int Progress => 100;
        public IJob WaitCompletion() => this;
        public object Result { get; }
        public Exception Exception => null;

        public void Cancel() => 
            throw new InvalidOperationException(Name + ".Cancel is not supported for this job type");
    }
}
