using System;
using System.Threading;

namespace Daldario.VIIS.Utils
{
    /// <summary> Локер запроса блокировки с отменой </summary>
    public class CancellationTryLocker : IDisposable
    {
        /// <summary> Объект блокировки </summary>
        private readonly object _lock;

        /// <summary> Флаг наличия блокировки </summary>
        private bool _lockTaken;

        /// <summary> Создает локер запроса блокировки с отменой </summary>
        /// <param name="lockObj">Объект блокировки</param>
        /// <param name="cancellationTokenSource">Источник сигнала об отмене</param>
        public static CancellationTryLocker Lock(object lockObj, CancellationTokenSource cancellationTokenSource)
            => new CancellationTryLocker(lockObj,
                cancellationTokenSource);

        /// <summary> Создает локер запроса блокировки с отменой </summary>
        /// <param name="cancellationTokenSource">Источник сигнала об отмене</param>
        /// <param name="lockObj">Объект блокировки</param>
        private CancellationTryLocker(object lockObj, CancellationTokenSource cancellationTokenSource)
        {
            if (cancellationTokenSource == null)
            {
                throw new ArgumentNullException(nameof(cancellationTokenSource));
            }

            _lock = lockObj ?? throw new ArgumentNullException(nameof(lockObj));

            // Blocks until the monitor is entered or cancellation is seen; on cancellation the
            // constructor throws, so no instance is returned and nothing must be disposed.
            WaitForLock(cancellationTokenSource);
        }

        public void Dispose()
        {
            if (_lockTaken)
            {
                // Exit runs only when TryEnter succeeded, so disposing after a failed wait never
                // releases a monitor this thread does not own.
                Monitor.Exit(_lock);
            }
        }

        /// <summary> Ждет штатной блокировки или запроса на отмену </summary>
        /// <param name="cancellationTokenSource">Источник сигнала об отмене</param>
        private void WaitForLock(CancellationTokenSource cancellationTokenSource)
        {
            // Cancellation is checked only between attempts, so it is noticed at most about 100 ms
            // late.
            while (!cancellationTokenSource.IsCancellationRequested)
            {
                // The 100 ms timeout bounds each attempt so the cancellation flag is rechecked
                // regularly.
                _lockTaken = Monitor.TryEnter(_lock, 100);
                if (_lockTaken)
                {
                    return;
                }
            }

            // Also reached without any attempt when the source is already cancelled on entry.
            throw new OperationCanceledException();
        }
    }
}
