/*
 * Fluent helpers for IJob: predicates over JobState, waits, and background watchers. The watchers
 * share one pattern: a System.Threading.Timer that fires one tick, reschedules itself after its
 * work, and disposes itself once the job reaches a terminal state, so ticks of one watcher never
 * overlap. The watchers return before the job finishes, and most methods returning IJob hand back
 * the same job so calls chain. FreezeOnCompletion and ReplaceOnCompletionWith instead return
 * wrapper jobs.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Core.Extensions
{
    public static class JobExtensions
    {
        private const int OneHundredPercent = 100;

        /// <summary>
        /// Calls pollAction every pollPeriodMsec on a timer thread until the job completes, while
        /// the caller goes on to the job's own parameterless WaitCompletion.
        /// </summary>
        public static IJob WaitCompletion(
            this IJob job,
            Action pollAction,
            int pollPeriodMsec = 1_000)
        {
            // The "frame loop" is never disposed unless `job` completes. Therefore, `job` has
            // to be always completable. Otherwise some memory/resource may leak.
            var frameLoop = new Timer(self => {
                var timer = (Timer) self!;
                if (job.IsCompleted())
                {
                    timer.Dispose();
                }
                else
                {
                    pollAction();
                    timer.Change(pollPeriodMsec, -1);
                }
            });
            // Due time 0 with period -1 fires one tick now; each tick schedules the next only
            // after its own work, so ticks never overlap.
            frameLoop.Change(0, -1);

            job.WaitCompletion();

            return job;
        }

        public static IJob WaitCompletion(this IJob job, TimeSpan withTimeout)
        {
            var jobTimer = Stopwatch.StartNew();

            // Busy-polls State without pausing until completion or timeout, and returns the job
            // either way, so callers must check IsCompleted. With TimeSpan.Zero an unfinished job
            // is checked once and returned at once.
            while (!job.IsCompleted())
            {
                if (jobTimer.Elapsed >= withTimeout)
                {
                    break;
                }
            }

            return job;
        }

        public static bool IsRunning(this IJob job) =>
            job.State == JobState.Running;

        public static bool IsCompleted(this IJob job)
        {
            var state = job.State;
            // Exception and Terminated count as completed too; State is read once so all
            // comparisons see the same value.
            return state == JobState.Completed ||
                    state == JobState.Terminated ||
                    state == JobState.Exception ||
                    state == JobState.CompletedWithWarnings;
        }

        public static bool IsSucceeded(this IJob job)
        {
            var state = job.State;
            return state == JobState.Completed ||
                state == JobState.CompletedWithWarnings;
        }

        public static bool IsFailed(this IJob job) =>
            job.State == JobState.Exception;

        public static bool IsCanceled(this IJob job) =>
            job.State == JobState.Terminated;

        public static bool HasStarted(this IJob job) =>
            job.IsRunning() || job.IsCompleted();

        /// <summary>
        /// Runs continuation once, on a timer thread, at the first tick that sees the job
        /// completed, then disposes the timer even if continuation throws; the method itself
        /// returns at once.
        /// </summary>
        public static void AttachContinuation(this IJob job, Action continuation, int pollPeriodMsec = 500)
        {
            // The "frame loop" is never disposed unless `job` completes. Therefore, `job` has
            // to be always completable. Otherwise some memory/resource may leak.
            var frameLoop = new Timer(self => {
                var timer = (Timer) self!;
                if (!job.IsCompleted())
                {
                    timer.Change(pollPeriodMsec, -1);
                }
                else
                {
                    try
                    {
                        continuation();
                    }
                    finally
                    {
                        timer.Dispose();
                    }
                }
            });
            frameLoop.Change(0, -1);
        }

        public static IJob OnSuccess(this IJob job, Action<IJob> actionToExecute)
        {
            job.AttachContinuation(
                () => {
                    // Runs only for Completed or CompletedWithWarnings, so a terminated job
                    // triggers neither OnSuccess nor OnFailure.
                    if (job.IsSucceeded())
                    {
                        actionToExecute(job);
                    }
                });

            return job;
        }

        public static IJob OnFailure(this IJob job, Action<IJob> actionToExecute)
        {
            job.AttachContinuation(
                () => {
                    if (job.IsFailed())
                    {
                        actionToExecute(job);
                    }
                });

            return job;
        }

        public static IJob LogExceptionIfFailed(this IJob job, IComponentLogger logger)
        {
            // Checks the state at the moment of the call and does not wait, so a still-running job
            // is not logged.
            if (job.IsFailed())
            {
                logger.Error($"Job '{job.Name}' has finished with exception: {job.Exception}");
            }

            return job;
        }

        public static IJob ThrowIfFailed(this IJob job)
        {
            if (job.IsFailed())
            {
                // Relies on Exception being set whenever the state is Exception.
                throw job.Exception!;
            }

            return job;
        }

        /// <summary>
        /// Logs before throwing, since ThrowIfFailed leaves the chain.
        /// </summary>
        public static IJob LogAndThrowIfFailed(this IJob job, IComponentLogger logger) =>
            job.LogExceptionIfFailed(logger).ThrowIfFailed();

        public static IJob SendProgressTo(this IJob job, ProgressToken progressToken, int pollPeriodMsec = 500)
        {
            var frameLoop = new Timer(self => {
                var timer = (Timer) self!;
                // Copies Progress while running and forces 100 on success; after failure or
                // cancellation the token keeps the last value polled while running, e.g. 40.
                if (job.IsRunning())
                {
                    progressToken.Progress = job.Progress;
                }

                if (job.IsSucceeded())
                {
                    progressToken.Progress = OneHundredPercent;
                }

                if (job.IsCompleted())
                {
                    timer.Dispose();
                }
                else
                {
                    timer.Change(pollPeriodMsec, -1);
                }
            });
            frameLoop.Change(0, -1);

            return job;
        }

        public static IJob HandleCancellationRequestFrom(this IJob job, JobCancellationToken cancellationToken, int pollPeriodMsec = 500)
        {
            var frameLoop = new Timer(self => {
                var timer = (Timer) self!;
                // Cancel is requested only while the job is running; if it is still Running on a
                // later tick, Cancel is called again.
                if (job.IsRunning() && cancellationToken.IsCancellationRequested && ! job.IsCanceled())
                {
                    job.Cancel();
                }

                if (job.IsCompleted())
                {
                    timer.Dispose();
                }
                else
                {
                    timer.Change(pollPeriodMsec, -1);
                }
            });
            frameLoop.Change(0, -1);

            return job;
        }

        /// <summary>
        /// Returns a new wrapper object rather than the given job instance.
        /// </summary>
        public static IJob FreezeOnCompletion(this IJob activeJob) =>
            new FreezeOnCompletionJob(activeJob);

        /// <summary>
        /// Lets a fluent chain keep a reference, e.g. Start().StoreJobReferenceIn(out var
        /// j).SendProgressTo(token).
        /// </summary>
        public static TJob StoreJobReferenceIn<TJob>(this TJob job, out TJob variable)
            where TJob : class
        {
            variable = job;
            return job;
        }

        public static IJob ReplaceOnCompletionWith(
            this IJob job,
            Func<JobState> jobStateReplacement,
            Func<Exception?> jobExceptionReplacement)
        {
            // Returns a new wrapper object rather than the given job instance.
            return new JobWithReplacementsOnCompletion(job, jobStateReplacement, jobExceptionReplacement);
        }
    }
}
