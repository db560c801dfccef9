/*
 * Presents a vCenter task as an IJob by querying the task's info property on demand. State,
 * Progress, Result, IsCancellable and Exception each issue a fresh query, and only the exception
 * is kept in a field. Create reads the info once to get the name. WaitCompletion polls until the
 * job counts as completed, and Cancel either asks vCenter to cancel or waits.
 */
namespace Daldario.Viis.Hypervisors.VmWare
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

using Common;
    using Common.Extensions;

    using Core;
    using Core.Extensions;
    using Core.Jobs;

    using Extensions;

    using VimApi;

    using VmWareConnector;

    public class VmWareTask : IJob, INamedEntity
    {
        private const int OneHundredPercent = 100;
        private readonly VCenterSession _vCenterSession;

        private readonly ManagedObjectReference _taskReference;

        private VmWareTaskException _exception;

        public static IJob Create(VCenterSession vCenterSession, ManagedObjectReference taskReference)
        {
            TaskInfo taskInfo = RequestTaskInfo(taskReference, vCenterSession);

            string taskName = taskInfo.name;
            // A null or empty task name falls back to a fixed label.
            taskName = Condition.IsNotNullOrEmpty(taskName) ? taskName : "Anonymous VmWare task";

            return new VmWareTask(
                    taskName,
                    taskReference,
                    vCenterSession)
                .FreezeOnCompletion();
        }

        /// <summary>
        /// Maps vCenter task states to job states; a state missing from these four keys would make
        /// the State indexer throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<TaskInfoState, JobState> _taskToJobStateMapping =
            new Dictionary<TaskInfoState, JobState>
                {
                    {
                        TaskInfoState.queued,
                        JobState.New
                    },
                    {
                        TaskInfoState.running,
                        JobState.Running
                    },
                    {
                        TaskInfoState.success,
                        JobState.Finished
                    },
                    {
                        TaskInfoState.error,
                        JobState.Faulted
                    }
                };

        private VmWareTask(string name, ManagedObjectReference taskReference, VCenterSession vCenterSession)
        {
            Name = name;
            _vCenterSession = vCenterSession;
            _taskReference = taskReference;
        }

        public string Name { get; }

        public JobState State
        {
            get
            {
                TaskInfoState taskInfoState = RequestTaskInfo().state;

                return _taskToJobStateMapping[taskInfoState];
            }
        }

        public void Cancel()
        {
            if (IsCancellable)
            {
                _vCenterSession.Service.CancelTaskAsync(_taskReference).GetResult();
            }
            else
            {
                WaitCompletion();
            }
        }

        /// <summary>
        /// Finished reports 100 without a second query; otherwise progress comes from a separate
        /// query, not the one behind State.
        /// </summary>
        public int Progress => State != JobState.Finished ? RequestTaskInfo().progress : OneHundredPercent;

        public IJob WaitCompletion()
        {
            // Polls every 500 ms on the calling thread, with no timeout.
            while (!this.IsCompleted())
            {
                Thread.Sleep(500);
            }

            return this;
        }

        public object Result => RequestTaskInfo().result;

        /// <summary>
        /// Only a Faulted state builds an exception, made from the task's error through
        /// CachedValueContext with the _exception field passed by reference; other states give
        /// null.
        /// </summary>
        public Exception Exception => State == JobState.Faulted
            ? CachedValueContext.GetValue(ref _exception,
                () => new VmWareTaskException(
                    RequestTaskInfo().error))
            : null;

        public bool IsCancellable => RequestTaskInfo().cancelable;

        /// <summary>
        /// Any query failure becomes a synthetic error TaskInfo at 100 percent that carries the
        /// exception message. State then reports Faulted and Exception wraps that message, so
        /// callers do not see the throw.
        /// </summary>
        private TaskInfo RequestTaskInfo()
        {
            try
            {
                return RequestTaskInfo(_taskReference, _vCenterSession);
            }
            catch (Exception exception)
            {
                return new TaskInfo
                       {
                           state = TaskInfoState.error,
                           progress = OneHundredPercent,
                           error = new LocalizedMethodFault { localizedMessage = exception.Message }
                       };
            }
        }

        /// <summary>
        /// Static form used by Create, which has no such conversion, so a failed query there
        /// reaches the caller.
        /// </summary>
        private static TaskInfo RequestTaskInfo(ManagedObjectReference taskReference, VCenterSession vCenterSession)
        {
            return
                QueryBuilder
                    .StartFromRootObject(taskReference)
                    .SelectPropertyValues(VmWareObjectType.Task, PropertyNames.Task.Info)
                    .PerformQueryOn(vCenterSession)
                    .Single()
                    .GetPropertyValue<TaskInfo>(PropertyNames.Task.Info);
        }
    }
}
