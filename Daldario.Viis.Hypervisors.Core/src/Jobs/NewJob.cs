/*
 * A placeholder job that is never run: it stays Created with zero progress, ignores Cancel and
 * throws on WaitCompletion. An empty or null name falls back to the type name.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class NewJob : IJob
    {
        public NewJob(string name = "")
        {
            Name = string.IsNullOrEmpty(name) ? GetType().Name : name;
        }

        public string Name { get; }
        public JobState State => JobState.Created;
        public void Cancel() { }
        public int Progress => 0;
        public IJob WaitCompletion() => throw new InvalidOperationException("Cannot wait for job that will never starts");
        public object Result => null;
        public Exception Exception => null;
    }
}
