/*
 * Runs an action repeatedly on a fixed period until a cancellation token fires, logging failures
 * instead of propagating them. Run waits before each call and RunThenWait calls first. Both wrap
 * the action in a bool-returning function and pass it to the private Run, which rejects a zero
 * period, picks the loop and logs whatever ends it. RunIgnoreErrors instead blocks a thread-pool
 * thread on the token's wait handle and logs each failed call, so one failure does not stop its
 * loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Daldario.VIIS.Logging;

namespace Daldario.VIIS.Utils
{
    public static class StaticPeriodicTask
    {
        public static Task Run(Action action, TimeSpan pollPeriod, CancellationToken cancellationToken,
            IComponentLogger logger)
        {
            // Always returns true, so the loop ends only through cancellation or an exception from
            // the action.
            bool Func()
            {
                action();
                return true;
            }

            return Run(Func, pollPeriod, cancellationToken, logger);
        }

        public static Task RunThenWait(Action action, TimeSpan pollPeriod, CancellationToken cancellationToken,
            IComponentLogger logger)
        {
            bool Func()
            {
                action();
                return true;
            }

            return Run(Func, pollPeriod, cancellationToken, logger, true);
        }

        private static async Task Run(Func<bool> func,
            TimeSpan pollPeriod,
            CancellationToken cancellationToken,
            IComponentLogger logger,
            bool runThanWait = false)
        {
            if (pollPeriod == TimeSpan.Zero)
            {
                // это мера против полного синхронного блокирования всего метода, ибо
                // задержка запускается через Task.Delay(TimeSpan.Zero)
                throw new ArgumentException("Background task started with zero poll period. " +
                                            "It causes synchronous Task.Delay (and whole method) execution.");
            }

            try
            {
                if (runThanWait)
                {
                    await RunThenWait(func, pollPeriod, cancellationToken);
                }
                else
                {
                    await WaitThenRun(func, pollPeriod, cancellationToken);
                }
            }
            catch (TaskCanceledException e)
            {
                // Cancellation during Task.Delay surfaces here as TaskCanceledException, and it is
                // logged at info level rather than as a warning.
                logger.Info(e, "The task was cancelled");
            }
            catch (AggregateException e)
            {
                // Logs each non-cancellation inner exception, flattening nested aggregates.
                foreach (var ex in e.Exclude(typeof(TaskCanceledException)))
                {
                    logger.Warn(ex.ToString());
                }
            }
            catch (Exception e)
            {
                // Any other exception from the action ends the loop; it is logged and the returned
                // task completes normally.
                logger.Warn(e);
            }
        }

        public static async Task RunIgnoreErrors(Action action,
            TimeSpan pollPeriod,
            CancellationToken cancellationToken,
            IComponentLogger logger)
        {
            try
            {
                await Task.Run(() =>
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        // Blocks for up to pollPeriod, returning early if the token is cancelled;
                        // the following check avoids one more call after cancellation.
                        cancellationToken.WaitHandle.WaitOne(pollPeriod);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // Errors are logged inside the helper, so the loop keeps running after a
                        // failing call.
                        CallActionNoThrow(action, logger);
                    }

                }, cancellationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException e)
            {
                // Reached if the token is already cancelled when Task.Run is called, so the
                // delegate never starts.
                logger.Info(e, "The task was cancelled");
            }
            catch (Exception e)
            {
                logger.Warn(e);
            }
        }

        private static async Task WaitThenRun(Func<bool> func, TimeSpan pollPeriod, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // With a pollPeriod of 5 seconds, the first call happens about 5 seconds after
                // start; cancellation during the wait throws TaskCanceledException to the caller.
                await Task.Delay(pollPeriod, cancellationToken);

                if (!func.Invoke())
                {
                    break;
                }
            }
        }

        private static async Task RunThenWait(Func<bool> func, TimeSpan pollPeriod, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                if (!func.Invoke())
                {
                    break;
                }

                // Here the first call is immediate, and the delay follows each call.
                await Task.Delay(pollPeriod, cancellationToken);
            }
        }

        private static void CallActionNoThrow(Action action, IComponentLogger logger)
        {
            try
            {
                action();
            }
            catch (AggregateException e)
            {
                foreach (var ex in e.Exclude(typeof(TaskCanceledException)))
                {
                    logger.Warn(ex);
                }
            }
            catch (Exception e)
            {
                logger.Warn(e);
            }
        }
    }
}
