using System;
using System.Threading;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using XenAPI;

namespace Daldario.Viis.Hypervisors.Xen.DeploySteps
{
    /// <summary>
    /// Follows a task of the Xen host as a job. Every read asks the host, so two reads in a row can
    /// differ.
    /// </summary>
    public class XenTaskHandler : IJob
    {
        private const int PollIntervalMilliseconds = 500;

        private readonly XenRef<XenAPI.Task> _task;
        private readonly Session _session;

        public XenTaskHandler(XenRef<XenAPI.Task> task, Session session)
        {
            _task = task;
            _session = session;
            Name = XenAPI.Task.get_name_label(session, task);
        }

        public string Name { get; }

        public JobState State => XenAPI.Task.get_status(_session, _task) switch
        {
            task_status_type.pending => JobState.Running,
            task_status_type.success => JobState.Finished,
            task_status_type.failure => JobState.Faulted,
            task_status_type.cancelling => JobState.Stopping,
            task_status_type.cancelled => JobState.Cancelled,
            _ => JobState.Unknown
        };

        public void Cancel() => XenAPI.Task.cancel(_session, _task);

        /// <summary>
        /// The host reports progress from 0 to 1.
        /// </summary>
        public int Progress => (int)(XenAPI.Task.get_progress(_session, _task) * 100);

        public IJob WaitCompletion()
        {
            while (!this.IsCompleted())
            {
                Thread.Sleep(PollIntervalMilliseconds);
            }

            return this;
        }

        /// <summary>
        /// The result the host keeps as XML-RPC text, e.g. the reference of an imported machine.
        /// </summary>
        public object Result => XenAPI.Task.get_result(_session, _task);

        public Exception Exception => State == JobState.Faulted
            ? new XenTaskException(XenAPI.Task.get_error_info(_session, _task))
            : null;
    }
}
