/*
 * Defers creating a job until Start, then calls the given factory and forwards every IJob member
 * to the job it returns. Before Start, the placeholder NewJob makes State Created and Progress 0,
 * Cancel does nothing, and WaitCompletion throws.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class StartableJob : IStartableJob
    {
        private IJob _coreJob = new NewJob("Not initialized startable job");
        private readonly Func<IJob> _startJobExecution;
        private readonly bool _treatErrorAsWarning;

        public StartableJob(string name, Func<IJob> startJobExecution, bool treatErrorAsWarning = false)
        {
            _startJobExecution = startJobExecution;
            Name = name;
            _treatErrorAsWarning = treatErrorAsWarning;
        }

        public string Name { get; }

        public JobState State
        {
            get
            {
                // With treatErrorAsWarning a failure is reported as CompletedWithWarnings, while
                // Exception still returns the underlying exception.
                if (_treatErrorAsWarning && _coreJob.State == JobState.Exception)
                    return JobState.CompletedWithWarnings;
                
                return _coreJob.State;
            }
        }

        public void Cancel() => _coreJob.Cancel();
        public int Progress => _coreJob.Progress;
        public IJob WaitCompletion()
        {
            _coreJob.WaitCompletion();
            return this;
        }
        public object Result => _coreJob.Result;
        public Exception Exception => _coreJob.Exception;

        public IJob Start()
        {
            // Each call invokes the factory again and replaces the current job.
            _coreJob = _startJobExecution.Invoke();
            return this;
        }
    }
}
