/*
 * A startable job whose Start always throws, so it stays Created for good. Cancel does nothing and
 * Exception is null, while WaitCompletion and Result throw rather than block or return a value.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class NotStartableJob : IStartableJob
    {
        /// <summary>
        /// The name is stored as given, with no fallback for null or empty.
        /// </summary>
        public NotStartableJob(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public JobState State => JobState.Created;
        public void Cancel() { }
        public int Progress => 0;

        public IJob WaitCompletion() =>
            throw new InvalidOperationException("Cannot wait for job that will never start");

        public object Result =>
            throw new InvalidOperationException("Cannot get result of job that will never start");

        public Exception Exception => null;

        public IJob Start() =>
            throw new InvalidOperationException("Job could not be started");
    }
}
