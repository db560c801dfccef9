/*
 * Polls a condition with a one-shot timer until it holds, while a background TaskJob waits on an
 * event and fails with a caller-supplied exception if the timeout passes first. The timer callback
 * checks the condition and either re-arms itself for the next check or signals
 * _conditionSatisfiedEvent; a check that throws also signals, after storing its exception. The
 * TaskJob arms the timer, waits step by step in TrackProgress, then stops the timer and rethrows
 * any stored exception. Every public IJob member forwards to the TaskJob.
 */
using System;
using System.Threading;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public class WaitForConditionJob : IStartableJob
    {
        private const int DefaultTimeoutInMinutes = 10;
        private const int DefaultPollIntervalInSeconds = 1;
        private readonly TaskJob _wrappedJob;
        /// <summary>
        /// Set by the timer callback when the condition holds or the check throws, and waited on by
        /// TrackProgress for up to one poll interval per step.
        /// </summary>
        private readonly EventWaitHandle _conditionSatisfiedEvent = new AutoResetEvent(false);
        private readonly object _exceptionSyncRoot = new object();
        /// <summary>
        /// Created disarmed and re-armed with a single due time after each unsatisfied check, so
        /// one check runs at a time.
        /// </summary>
        private readonly Timer _sequentialConditionChecker;
        /// <summary>
        /// Set when polling stops; the callback reads it so no check runs or reschedules after
        /// that.
        /// </summary>
        private volatile bool _timedOut;
        private Exception _exception;

        public static IJob Start(string name, Func<bool> checkCondition, Func<Exception> getExceptionToThrowOnTimeout)
        {
            return new WaitForConditionJob(
                name,
                checkCondition,
                getExceptionToThrowOnTimeout,
                TimeSpan.FromMinutes(DefaultTimeoutInMinutes),
                TimeSpan.FromSeconds(DefaultPollIntervalInSeconds)).Start();
        }

        public static IJob Start(string name, Func<bool> checkCondition, Func<Exception> getExceptionToThrowOnTimeout,
            TimeSpan timeout, TimeSpan pollInterval)
        {
            return new WaitForConditionJob(
                name,
                checkCondition,
                getExceptionToThrowOnTimeout,
                timeout,
                pollInterval).Start();
        }

        public WaitForConditionJob(string name, Func<bool> checkCondition,
            Func<Exception> getExceptionToThrowOnTimeout)
            : this(name, checkCondition, getExceptionToThrowOnTimeout,
                TimeSpan.FromMinutes(DefaultTimeoutInMinutes), TimeSpan.FromSeconds(DefaultPollIntervalInSeconds))
        {
        }

        private WaitForConditionJob(string name, Func<bool> checkCondition,
            Func<Exception> getExceptionToThrowOnTimeout, TimeSpan timeout, TimeSpan pollInterval)
        {
            // Due time and period are both infinite, so the callback does not run until
            // StartNextCheck arms it.
            _sequentialConditionChecker = new Timer(stateInfo =>
            {
                if (_timedOut)
                    return;

                // The state argument is _conditionSatisfiedEvent, passed in below.
                var autoResetEvent = (AutoResetEvent)stateInfo;

                bool isConditionSatisfied;

                try
                {
                    isConditionSatisfied = checkCondition.Invoke();
                }
                catch (Exception exceptionThrown)
                {
                    lock (_exceptionSyncRoot)
                        _exception = exceptionThrown;
                    
                    // Signalling here wakes TrackProgress at once; the stored exception is then
                    // thrown by StopSequentialConditionCheck.
                    autoResetEvent.Set();
                    return;
                }

                if (!isConditionSatisfied)
                {
                    // Re-armed for one more check only while polling is still active, with a delay
                    // of DefaultPollIntervalInSeconds.
                    if (!_timedOut)
                        StartNextCheck(TimeSpan.FromSeconds(DefaultPollIntervalInSeconds));
                    
                    return;
                }

                autoResetEvent.Set();
            }, _conditionSatisfiedEvent, Timeout.Infinite, Timeout.Infinite);


            _wrappedJob = new TaskJob(name, (progressToken, cancellationToken) =>
            {
                // The first check runs at once, with zero delay.
                StartSequentialConditionCheck();
                
                var conditionSatisfied = false;
                try
                {
                    conditionSatisfied = TrackProgress(progressToken, cancellationToken, timeout, pollInterval);
                }
                finally
                {
                    // Runs on success, timeout and cancellation alike. If a check threw, the
                    // exception thrown here replaces the normal outcome, so the job fails with the
                    // check's exception.
                    StopSequentialConditionCheck();
                }

                // The factory is called only on timeout; the exception it returns becomes the
                // job's Exception through TaskJob.
                if (!conditionSatisfied)
                    throw getExceptionToThrowOnTimeout.Invoke();
            });
        }
        
        public string Name => _wrappedJob.Name;
        public JobState State => _wrappedJob.State;
        public void Cancel() => _wrappedJob.Cancel();
        public int Progress => _wrappedJob.Progress;
        public IJob WaitCompletion() => _wrappedJob.WaitCompletion();
        public object Result => _wrappedJob.Result;
        public Exception Exception => _wrappedJob.Exception;
        public IJob Start() => _wrappedJob.Start();

        /// <summary>
        /// Returns true as soon as the event is signalled and false after all steps pass. If
        /// pollInterval is not positive, the step count falls back to the timeout in whole seconds.
        /// </summary>
        private bool TrackProgress(ProgressToken progressToken, JobCancellationToken cancellationToken, TimeSpan timeout, TimeSpan pollInterval)
        {
            // The number of steps is the timeout divided by pollInterval, rounded up.
            // For a 10 minute timeout and a one-second interval that gives 600 steps.
            var numOfPollingSteps = pollInterval > TimeSpan.Zero
                ? (int) Math.Ceiling(timeout.TotalMilliseconds / pollInterval.TotalMilliseconds)
                : (int) timeout.TotalSeconds;

            for (var pollingStepNo = 0; pollingStepNo < numOfPollingSteps; pollingStepNo++)
            {
                cancellationToken.PerformCancellationIfRequested();
                // Progress rises linearly with the step: at step 150 of 600 it is 100 * 150 / 600
                // = 25.
                progressToken.Progress = 100 * pollingStepNo / numOfPollingSteps;
                
                // AutoResetEvent resets itself after a successful wait, so one signal satisfies
                // exactly one wait.
                if (_conditionSatisfiedEvent.WaitOne(pollInterval))
                {
                    progressToken.Progress = 100;
                    return true;
                }
            }
            return false;
        }

        private void StartSequentialConditionCheck()
        {
            StartNextCheck(TimeSpan.Zero);
        }

        private void StartNextCheck(TimeSpan delay)
        {
            // A period of Timeout.Infinite makes each arming fire once.
            _sequentialConditionChecker.Change((int) delay.TotalMilliseconds, Timeout.Infinite);
        }

        private void StopSequentialConditionCheck()
        {
            // Set before disarming so that a callback already running does not re-arm the timer.
            _timedOut = true;
            _sequentialConditionChecker.Change(Timeout.Infinite, Timeout.Infinite);

            lock (_exceptionSyncRoot)
            {
                if (_exception != null)
                    throw _exception;
            }
        }
    }
}
