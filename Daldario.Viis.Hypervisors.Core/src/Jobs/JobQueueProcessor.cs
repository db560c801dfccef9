/*
 * Runs a list of job factories one after another on a background TaskJob, invoking each factory
 * only when its turn comes and waiting for the job it returns. Overall progress is split evenly
 * between jobs and raised from each job's own progress while waiting. A throwing factory or a
 * failed job stops the queue unless continueOnError is set, and a cancel of the queue is forwarded
 * to the current job. QueuedJobSwitched fires after each processed job and once more when the
 * queue ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class JobQueueProcessor : IStartableJob
    {
        private readonly TaskJob _jobQueueProcessingTask;
        private readonly IReadOnlyCollection<Func<IJob>> _jobs;
        private readonly bool _continueOnError;
        private readonly IComponentLogger _logger;
        private readonly object _sync = new object();
        private const int OnePercent = 1;
        private const int OneHundredPercentProgress = 100;

        public static IJob Start(IReadOnlyCollection<Func<IJob>> jobGetters, IComponentLogger logger, bool continueOnError = false, string optionalName = null)
            => new JobQueueProcessor(jobGetters, logger, continueOnError, optionalName).Start();
        
        /// <summary>
        /// Starts with an empty handler so raising the event never needs a null check.
        /// </summary>
        public event EventHandler QueuedJobSwitched = (sender, args) => { };

        public JobQueueProcessor(IReadOnlyCollection<Func<IJob>> jobGetters, IComponentLogger logger, bool continueOnError = false, string optionalName = null)
        {
            Name = string.IsNullOrEmpty(optionalName) ? GetType().Name : optionalName;
            _jobs = jobGetters;
            _continueOnError = continueOnError;
            _jobQueueProcessingTask = new TaskJob("Jobs' queue processing task job", ProcessJobQueue);
            _logger = logger.CreateChildLogger(GetType());
        }

        public string Name { get; }
        public bool IsRunning
        {
            get
            {
                lock (_sync)
                {
                    return _jobQueueProcessingTask?.State == JobState.Running;
                }
            }
        }

        public IJob Start()
        {
            lock (_sync)
            {
                // Monitor locks are reentrant, so calling IsRunning while already holding _sync
                // does not deadlock. A second Start while the task is running throws instead.
                if (IsRunning)
                {
                    throw new InvalidOperationException("Jobs queue is already running");
                }

                _logger.Debug($"Starting job tracker");
                _jobQueueProcessingTask.Start();

                return this;
            }
        }
 
        public JobState State => _jobQueueProcessingTask.State;
        public int Progress => _jobQueueProcessingTask.Progress;
        public IJob WaitCompletion()
        {
            _jobQueueProcessingTask.WaitCompletion();
            return this;
        }
        public object Result => _jobQueueProcessingTask.Result;
        public Exception Exception => _jobQueueProcessingTask.Exception;
        public void Cancel()
        {
            lock (_sync)
            {
                _logger.Warn($"Cancellation of jobs queue processing has been requested");
                // TaskJob.Cancel waits for the task to end, so _sync stays held until then and
                // concurrent IsRunning or Start calls block.
                _jobQueueProcessingTask.Cancel();
            }
        }

        private void ProcessJobQueue(ProgressToken progressToken, JobCancellationToken cancellationToken)
        {
            progressToken.Progress = OnePercent;
            // Each job gets an equal share of 100: with 4 jobs that is 25.0, so job index 2 starts
            // at 50. With an empty list the loop never runs and progress goes from 1 straight to
            // 100.
            var jobPercentWeight = 100.0 / _jobs.Count();

            for (var jobI = 0; jobI < _jobs.Count; jobI++)
            {
                progressToken.Progress = (int) (jobI * jobPercentWeight);
                IJob nextJob = null;

                try
                {
                    // The factory runs only now, so each job is created only after the previous
                    // one has finished.
                    nextJob = _jobs.ElementAt(jobI).Invoke();
                }
                catch (Exception ex)
                {
                    _logger.Error($"Exception has been occured during attempt of job acquiring. {ex}");
                    // With continueOnError the failed factory is skipped and the next one runs;
                    // otherwise the rethrow ends ProcessJobQueue, and the TaskJob records the
                    // exception as this processor's failure.
                    if (_continueOnError || nextJob?.State == JobState.CompletedWithWarnings)
                    {
                        continue;
                    }

                    throw;
                }

                // The current overall progress is passed as the base, so the job's share is added
                // on top of what earlier jobs already contributed.
                ProcessJob(nextJob, cancellationToken, progressToken, progressToken.Progress, jobPercentWeight);
                OnQueuedJobChanged();
                _logger.Debug($"Job \'{nextJob.Name}\' has finished with state: {nextJob.State}.");

                // If the job ended canceled, the queue's own cancellation request is acted on here
                // before the next job starts.
                if (nextJob.IsCanceled())
                    cancellationToken.PerformCancellationIfRequested();

                // Without continueOnError a failed job ends the queue with its exception; with it,
                // the failure is only logged by ProcessJob and the next job runs.
                if (nextJob.IsFailed() && !_continueOnError)
                    throw nextJob.Exception;
            }

            progressToken.Progress = OneHundredPercentProgress;
            OnQueuedJobChanged();
        }

        private void ProcessJob(IJob job, JobCancellationToken cancellationToken, ProgressToken progressToken, int doneProgressBeforeJobStarts, double progressContributionOfJob)
        {
            _logger.Debug($"Starting job \'{job.Name}\'..");
            // Scales the job's 0 to 100 progress to its share: with 4 jobs the factor is 0.25, so
            // a job at 40 percent that started at 50 makes overall progress 60.
            var jobProgressPercentWeight = (progressContributionOfJob / 100.0);
            
            job
                .WaitCompletion(
                    pollAction: () =>
                    {
                        // Each poll forwards a pending cancel to the running job, so cancelling
                        // the queue also cancels the job in progress.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            job.Cancel();
                        }
                        var jobProgress = (int) (job.Progress * jobProgressPercentWeight);
                        progressToken.Progress = doneProgressBeforeJobStarts + jobProgress;
                    })
                .LogExceptionIfFailed(_logger);
        }

        private void OnQueuedJobChanged()
        {
            QueuedJobSwitched(this, null);
        }
    }
}
