/*
 * Keeps a value made by a supplied function and serves it until its time-to-live has passed. If
 * recalculateOnFirstRetrieve is set, the first read also recomputes it. Reads check expiry without
 * a lock, then check again under the lock, so threads that wait behind a recompute get the fresh
 * value. GetForceCalculated recomputes whatever the deadline.
 */
using System;

namespace OpenstackClient.Utils;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Bug", "S2696:Instance members should not write to \"static\" fields", Justification = "Locked")]
public class TimeoutCache<T> where T : class
{
    private readonly object _lock = new();
    private readonly TimeSpan _timeToLive;
    private readonly bool _recalculateOnFirstRetrieve;
    private readonly Func<T?> _functor;
    private DateTime _timeToDie;

    private bool _initialized;

    private T? _data;

    public TimeoutCache(Func<T?> functor, T? initialData, TimeSpan timeToLive,
        bool recalculateOnFirstRetrieve = true)
    {
        if (functor == null)
        {
            throw new ArgumentNullException(nameof(TimeoutCache<T>) + ": " + nameof(functor));
        }

        _functor = functor;
        _data = initialData;
        _timeToLive = timeToLive;
        _initialized = false;
        _recalculateOnFirstRetrieve = recalculateOnFirstRetrieve;

        // The clock starts at construction, so with recalculateOnFirstRetrieve false, initialData
        // is served for a full timeToLive.
        SetTimeToDie();
    }

    /// <summary>
    /// Indicates that cached item is already outdated and will be throwned out when requested.
    /// </summary>
    public bool NeedToCalculate => !_initialized && _recalculateOnFirstRetrieve || DateTime.UtcNow >= _timeToDie;

    public T? GetCachedOrCalculate()
    {
        if (NeedToCalculate)
        {
            lock (_lock)
            {
                // Checked again because another thread may have finished recomputing while this
                // one waited for the lock.
                if (NeedToCalculate)
                {
                    return GetCalculated_NoLock();
                }
            }
        }

        // Read without the lock, so a caller may get the value just before a concurrent recompute
        // replaces it.
        return _data;
    }

    public T? GetForceCalculated()
    {
        lock (_lock)
        {
            return GetCalculated_NoLock();
        }
    }

    private T? GetCalculated_NoLock()
    {
        try
        {
            // The deadline is reset before the function runs, so it counts from the start of the
            // computation. If the function throws, the deadline has still moved and the finally
            // block marks the cache as initialized. The exception propagates, and the old _data is
            // served until the new deadline.
            SetTimeToDie();
            _data = _functor.Invoke();
        }
        finally
        {
            _initialized = true;
        }

        return _data;
    }

    private void SetTimeToDie()
    {
        _timeToDie = DateTime.UtcNow + _timeToLive;
    }
}
