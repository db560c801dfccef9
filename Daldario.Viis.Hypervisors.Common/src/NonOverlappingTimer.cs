/*
 * Runs a callback on a timer so that ticks never overlap: the timer fires once per arming, and it
 * is re-armed only after the callback returns. Start asks for an immediate first tick, and each
 * later tick is then scheduled one interval after the previous callback ends. One lock guards both
 * re-arming and disposal, so a tick finishing during Dispose cannot re-arm a disposed Timer.
 */
using System;
using System.Threading;

namespace Daldario.Viis.Hypervisors.Common
{
    public class NonOverlappingTimer : IDisposable
    {
        private const long ZeroMilliseconds = 0;

        public NonOverlappingTimer(Action<NonOverlappingTimer> onTick, TimeSpan tickInterval)
        {
            _tickInterval = tickInterval;
            // A Timer built from only a callback has no due time, so nothing fires until Start
            // arms it.
            _timer = new Timer(_ =>
            { 
                onTick(this);
                // Re-arming after the callback means the next tick comes one full interval after
                // this one ended, however long onTick ran.
                ResetTimerIfNotDisposed();
            });
        }

        public void Start()
        {
            // Due time zero makes the first tick run at once, on a thread-pool thread.
            SynchronizeTimerObjectAccess(timer => ResetTimerIfNotDisposed(requestImmediateTickProcessing: true));
        }

        public void Terminate()
        {
            Dispose();
        }

        public void Dispose()
        {
            SynchronizeTimerObjectAccess(timer =>
            {
                // The flag makes repeated Dispose or Terminate calls do nothing.
                if (!_timerIsDisposed)
                {
                    _timer.Dispose();
                    _timerIsDisposed = true;
                }
            });
        }

        private void ResetTimerIfNotDisposed(bool requestImmediateTickProcessing = false)
        {
            SynchronizeTimerObjectAccess(timer =>
            {
                // Without this check, Change on a disposed Timer would throw
                // ObjectDisposedException.
                if (_timerIsDisposed)
                    return;

                // A period of Timeout.Infinite makes each arming fire only once.
                timer.Change(
                    requestImmediateTickProcessing ? ZeroMilliseconds : (long) _tickInterval.TotalMilliseconds,
                    Timeout.Infinite);
            });
        }

        private void SynchronizeTimerObjectAccess(Action<Timer> actionToPerform)
        {
            lock (_timerSync)
            {
                actionToPerform(_timer);
            }
        }

        private readonly TimeSpan _tickInterval;
        private readonly Timer _timer;
        private readonly object _timerSync = new object();
        private bool _timerIsDisposed;
    }
}
