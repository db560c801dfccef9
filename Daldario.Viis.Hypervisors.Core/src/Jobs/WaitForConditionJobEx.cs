/*
 * Waits for a condition like WaitForConditionJob but keeps its own state instead of wrapping a
 * TaskJob: a polling timer checks the condition every poll interval, and a separate one-shot timer
 * marks the timeout. All state changes happen under _lock, and SetFinalJobState_NeedsLock lets
 * only the first final state win, stopping both timers when it does. Progress comes from elapsed
 * time against the timeout, and WaitCompletion and Cancel block by sleeping until the state is
 * final.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core.Extensions;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class WaitForConditionJobEx : IStartableJob
    {
        private const int ZeroPercent = 0;
        private const int OneHundredPercent = 100;
        private const int DefaultTimeoutInMinutes = 10;
        private const int DefaultPollIntervalInSeconds = 1;

        private readonly TimeSpan _pollInterval;
        private readonly TimeSpan _timeoutInterval;
        private readonly Timer _timeoutTimer;
        private readonly NonOverlappingTimer _pollingTimer;
        private readonly object _lock = new object();
        private readonly Stopwatch _jobStartStopWatch = new Stopwatch();
        /// <summary>
        /// Moves from Created to Running only in Start, then once to a final state.
        /// </summary>
        private volatile JobState _state = JobState.Created;
        private volatile bool _timeoutHasBeenReached;
        private volatile bool _jobHasBeenCancelled;
        /// <summary>
        /// Once true, later outcomes are ignored and Progress reports 100.
        /// </summary>
        private volatile bool _finalJobStateHasBeenSet;
        private volatile Exception _exception;

        public static IJob Start(string name, Func<bool> checkCondition, Func<Exception> getExceptionToThrowOnTimeout)
        {
            return new WaitForConditionJobEx(
                name,
                checkCondition,
                getExceptionToThrowOnTimeout,
                TimeSpan.FromMinutes(DefaultTimeoutInMinutes),
                TimeSpan.FromSeconds(DefaultPollIntervalInSeconds)).Start();
        }

        public static IJob Start(string name, Func<bool> checkCondition, Func<Exception> getExceptionToThrowOnTimeout,
            TimeSpan timeout, TimeSpan pollInterval)
        {
            return new WaitForConditionJobEx(
                name,
                checkCondition,
                getExceptionToThrowOnTimeout,
                timeout,
                pollInterval).Start();
        }

        private WaitForConditionJobEx(string name, Func<bool> checkCondition,
            Func<Exception> getExceptionToThrowOnTimeout, TimeSpan timeout, TimeSpan pollInterval)
        {
            Name = name;
            _pollInterval = pollInterval;
            _timeoutInterval = timeout;

            // sets `_timeoutHasBeenReached` to `true` when `_timeoutInterval` elapses
            _timeoutTimer = new Timer(state =>
            {
                lock (_lock)
                    _timeoutHasBeenReached = true;
            });

            _pollingTimer = new NonOverlappingTimer(_ =>
            {
                lock (_lock)
                {
                    // A cancel request is honoured on the next tick, before the condition is
                    // checked.
                    if (_jobHasBeenCancelled)
                    {
                        SetFinalJobState_NeedsLock(JobState.Terminated);
                        return;
                    }
                    if (_timeoutHasBeenReached)
                    {
                        if (SetFinalJobState_NeedsLock(JobState.Exception))
                            _exception = getExceptionToThrowOnTimeout();
                        return;
                    }
                }

                // The condition is evaluated outside the lock so a slow check does not block
                // State, Progress or Cancel; cancellation is checked again afterwards because it
                // may have been requested in the meantime.
                var conditionSatisfied =
                    TryCheckCondition(checkCondition, out var checkConditionException);

                lock (_lock)
                {
                    if (_jobHasBeenCancelled)
                    {
                        SetFinalJobState_NeedsLock(JobState.Terminated);
                        return;
                    }

                    // Null means the check threw; its exception becomes the job's exception.
                    if (conditionSatisfied == null)
                    {
                        if (SetFinalJobState_NeedsLock(JobState.Exception))
                            _exception = checkConditionException;
                        return;
                    }

                    // If the condition holds in the same tick that finds the timeout reached,
                    // Completed is set first and the timeout check below finds the state already
                    // final, so success wins.
                    if ((bool)conditionSatisfied)
                        SetFinalJobState_NeedsLock(JobState.Completed);

                    // When the condition is false and the timeout has been reached, the job fails
                    // with the caller-supplied exception; the factory is called only once because
                    // only the first SetFinalJobState_NeedsLock call returns true.
                    if (_timeoutHasBeenReached)
                        if (SetFinalJobState_NeedsLock(JobState.Exception))
                            _exception = getExceptionToThrowOnTimeout();
                }
            }, _pollInterval);
        }

        public string Name { get; }

        public JobState State
        {
            get
            {
                lock (_lock)
                    return _state;
            }
        }

        public int Progress
        {
            get
            {
                lock (_lock)
                {
                    if (_finalJobStateHasBeenSet)
                        return OneHundredPercent;

                    if (_state == JobState.Created)
                        return ZeroPercent;

                    return CalculateRunningJobProgress_NeedsLock();
                }
            }
        }

        public object Result => null;

        public Exception Exception
        {
            get
            {
                lock (_lock)
                    return _exception;
            }
        }

        /// <summary>
        /// Only sets a flag; the polling callback turns it into Terminated on its next tick, and
        /// WaitCompletion blocks until then.
        /// </summary>
        public void Cancel()
        {
            lock (_lock)
                _jobHasBeenCancelled = true;

            WaitCompletion();
        }

        /// <summary>
        /// Sleeps one poll interval at a time, so it can return up to one interval after the job
        /// has finished.
        /// </summary>
        public IJob WaitCompletion()
        {
            while (!this.IsCompleted())
                System.Threading.Thread.Sleep(_pollInterval);

            return this;
        }
        
        public IJob Start()
        {
            lock (_lock)
            {
                // Starting again is a no-op that returns this.
                if (_state != JobState.Created)
                    return this;
                
                _state = JobState.Running;
                // Armed once for the whole timeout, with no period.
                _timeoutTimer.Change((long) _timeoutInterval.TotalMilliseconds, Timeout.Infinite);
                _pollingTimer.Start();
                // Progress is measured by this stopwatch.
                _jobStartStopWatch.Start();

                return this;
            }
        }

        /// <summary>
        /// Callers must hold _lock. Returns true only for the first call, which stops both timers
        /// and sets the state; later calls change nothing.
        /// </summary>
        private bool SetFinalJobState_NeedsLock(JobState finalJobState)
        {
            if (_finalJobStateHasBeenSet)
                return false;

            _finalJobStateHasBeenSet = true;
            
            _pollingTimer.Terminate();
            _timeoutTimer.Dispose();

            _state = finalJobState;
            return true;
        }

        private int CalculateRunningJobProgress_NeedsLock()
        {
            var elapsedJobTimeTotalMilliseconds = _jobStartStopWatch.Elapsed.TotalMilliseconds;
            var jobTimeout = _timeoutInterval.TotalMilliseconds;
            // With a 10 minute timeout (600000 ms) and 150000 ms elapsed this gives 25; it stays
            // at 100 once the elapsed time passes the timeout while the job is still Running.
            var progress = Math.Min(100.0 * elapsedJobTimeTotalMilliseconds / jobTimeout, OneHundredPercent);

            return (int) progress;
        }

        /// <summary>
        /// Returns the condition's value, or null with the thrown exception in
        /// checkConditionException.
        /// </summary>
        private static bool? TryCheckCondition(Func<bool> checkCondition, out Exception checkConditionException)
        {
            checkConditionException = null;
            
            try
            {
                return checkCondition.Invoke();
            }
            catch (Exception ex)
            {
                checkConditionException = ex;
            }

            return null;
        }
    }
}
