/*
 * Wraps a CancellationTokenSource with a flag, both guarded by one lock. RequestCancellation sets
 * the flag and cancels the source. PerformCancellationIfRequested throws
 * OperationCanceledException once the flag is set. GetCancellationToken hands out the source's
 * token for APIs that take one.
 */
using System.Threading;

namespace Daldario.Viis.Hypervisors.Core.Jobs;

public class JobCancellationToken
{
    public JobCancellationToken(CancellationTokenSource cancellationTokenSource)
    {
        _cancellationTokenSource = cancellationTokenSource;
    }

    public bool IsCancellationRequested
    {
        get
        {
            lock (_syncRoot)
            {
                return _cancellationRequested;
            }
        }
    }

    public void RequestCancellation()
    {
        lock (_syncRoot)
        {
            // The flag and the source change together under the lock, so no reader sees the flag
            // set while the token is still uncancelled.
            _cancellationRequested = true;
            _cancellationTokenSource.Cancel();
        }
    }

    public void PerformCancellationIfRequested()
    {
        lock (_syncRoot)
        {
            // C# locks are reentrant, so reading IsCancellationRequested while this lock is held
            // does not deadlock.
            if (IsCancellationRequested == false)
            {
                return;
            }

            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
        }
    }

    public CancellationToken GetCancellationToken()
    {
        lock (_syncRoot)
        {
            if (IsCancellationRequested == true)
            {
                _cancellationTokenSource.Cancel();
            }

            return _cancellationTokenSource.Token;
        }
    }

    private readonly CancellationTokenSource _cancellationTokenSource;
    private bool _cancellationRequested = false;
    private readonly object _syncRoot = new();
}
