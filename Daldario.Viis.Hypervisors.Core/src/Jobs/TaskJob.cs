/*
 * Runs a delegate on a Task and exposes it as a job with state, progress, cancellation and a
 * captured exception. The delegate gets a ProgressToken to write progress to and a
 * JobCancellationToken built on the job's CancellationTokenSource. Exceptions thrown by the
 * delegate are caught and stored, so State reports them as Exception instead of through a faulted
 * task. The generic TaskJob<TResult> wraps a plain TaskJob and keeps the function's return value
 * as Result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class TaskJob<TResult> : IStartableJob
    {
        private TResult _result;
        private readonly TaskJob _wrappedTaskJob;
        
        public static TaskJob<TResult> StartNew(string name, Func<ProgressToken, JobCancellationToken, TResult> functionToPerform)
        {
            var taskJob = CreateNew(name, functionToPerform);
            taskJob.Start();
            return taskJob;
        }

        public static TaskJob<TResult> CreateNew(string name, Func<ProgressToken, JobCancellationToken, TResult> functionToPerform) =>
            new TaskJob<TResult>(name, functionToPerform);

        public TaskJob(string name, Func<ProgressToken, JobCancellationToken, TResult> functionToPerform)
        {
            _wrappedTaskJob = new TaskJob(name, (progressToken, cancellationToken) =>
            {
                // The result is saved only if the function returns; if it throws, Result stays
                // default(TResult), such as 0 for int or null for a reference type.
                SaveResult(functionToPerform(progressToken, cancellationToken));
            });
        }

        public JobState State => _wrappedTaskJob.State;
        public void Cancel() => _wrappedTaskJob.Cancel();
        public int Progress => _wrappedTaskJob.Progress;
        public IJob WaitCompletion()
        {
            _wrappedTaskJob.WaitCompletion();
            return this;
        }
        /// <summary>
        /// Read without waiting, so before completion this is also that default value.
        /// </summary>
        public object Result => _result;
        public Exception Exception => _wrappedTaskJob.Exception;
        public IJob Start()
        {
            _wrappedTaskJob.Start();
            return this;
        }
        public string Name => _wrappedTaskJob.Name;

        private void SaveResult(TResult result)
        {
            _result = result;
        }
    }

    public class TaskJob : IStartableJob
    {
        private readonly IComponentLogger _logger;
        
        private readonly object _exceptionSyncRoot = new object();

        public static TaskJob StartNew(string name, Action<ProgressToken, JobCancellationToken> actionToPerform, IComponentLogger logger = null)
        {
            var taskJob = CreateNew(name, actionToPerform, logger);
            taskJob.Start();
            return taskJob;
        }

        public static TaskJob CreateNew(string name, Action<ProgressToken, JobCancellationToken> actionToPerform, IComponentLogger logger = null) =>
            new TaskJob(name, actionToPerform, logger);

        public TaskJob(string name, Action<ProgressToken, JobCancellationToken> actionToPerform, IComponentLogger logger = null)
        {
            Name = name;
            _logger = logger;
            _progressToken = new ProgressToken();
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = new JobCancellationToken(_cancellationTokenSource);
            // The task is created unstarted, so nothing runs until Start. Passing the source's
            // token means a task cancelled before it runs goes straight to Canceled without
            // running the delegate.
            _task = new Task(() =>
            {
                try
                {
                    actionToPerform(_progressToken, _cancellationToken);
                }
                catch (Exception ex)
                {
                    // Written under the lock because State and Exception read it from other
                    // threads.
                    lock (_exceptionSyncRoot)
                        _exception = ex;
                }
            }, _cancellationTokenSource.Token);
        }

        public IJob Start()
        {
            // A Task can be started only once, so a second Start throws InvalidOperationException.
            _task.Start();
            return this;
        }

        public string Name { get; }
        
        public JobState State
        {
            get
            {
                lock (_exceptionSyncRoot)
                {
                    // A cancel request is checked first, ahead of a stored exception and the task
                    // status, so a job cancelled after it finished still reports Terminated.
                    if (_cancellationTokenSource.Token.IsCancellationRequested)
                        return JobState.Terminated;

                    if (_exception != null)
                        return JobState.Exception;

                    return ConvertTaskStatusToJobState(_task.Status);
                }
            }
        }

        public void Cancel()
        {
            _cancellationToken.RequestCancellation();
            // Blocks until the delegate returns; how soon that happens depends on whether the
            // delegate checks the token. Waiting on a task cancelled before it ran throws
            // AggregateException, which the filter swallows; any other exception propagates.
            try
            {
                _task.Wait();
            }
            catch (AggregateException) when (_task.IsCanceled)
            {
            }
        }

        public int Progress => _progressToken.Progress;

        public IJob WaitCompletion()
        {
            // Same filter as in Cancel: only the AggregateException of a task cancelled before it
            // ran is swallowed.
            try
            {
                _task.Wait();
            }
            catch (AggregateException) when (_task.IsCanceled)
            {
            }

            return this;
        }

        /// <summary>
        /// The non-generic job never has a result.
        /// </summary>
        public object Result => null;
        private readonly Task _task;
        private readonly ProgressToken _progressToken;
        private readonly JobCancellationToken _cancellationToken;

        public Exception Exception
        {
            get
            {
                lock (_exceptionSyncRoot)
                    return _exception;
            }
        }

        private Exception _exception;
        private readonly CancellationTokenSource _cancellationTokenSource;

        static TaskJob()
        {
            // The handler is process-wide, so it marks unobserved exceptions of every Task as
            // observed, not only those of TaskJob instances.
            TaskScheduler.UnobservedTaskException += SetTaskJobExceptionAsObserved;
        }

        private static void SetTaskJobExceptionAsObserved(object sender, UnobservedTaskExceptionEventArgs args)
        {
            args.SetObserved();
        }

        /// <summary>
        /// All eight TaskStatus values are mapped; the default only catches values outside the
        /// enum.
        /// </summary>
        private static JobState ConvertTaskStatusToJobState(TaskStatus taskStatus)
        {
            switch (taskStatus)
            {
                case TaskStatus.Created:
                case TaskStatus.WaitingForActivation:
                    return JobState.Created;

                case TaskStatus.WaitingToRun:
                case TaskStatus.Running:
                case TaskStatus.WaitingForChildrenToComplete:
                    return JobState.Running;

                case TaskStatus.RanToCompletion:
                    return JobState.Completed;

                case TaskStatus.Faulted:
                    return JobState.Exception;

                case TaskStatus.Canceled:
                    return JobState.Terminated;

                default:
                    return JobState.Unknown;
            }
        }
    }
}
