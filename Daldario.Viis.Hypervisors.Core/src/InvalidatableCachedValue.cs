/*
 * Caches a value from a factory and refreshes it on a read once more than the interval has passed
 * since the last refresh; the default interval is 30 seconds.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core;

public class InvalidatableCachedValue<T>
{
    public InvalidatableCachedValue(Func<T> getValue)
        :this(getValue, DefaultInvalidationInterval)
    {
        
    }

    public InvalidatableCachedValue(Func<T> getValue, TimeSpan invalidationInterval)
    {
        _getValue = getValue;
        _invalidationInterval = invalidationInterval;
    }

    public T Value
    {
        get
        {
            var now = DateTime.Now;
            // The timestamp starts at DateTime.MinValue, so the first read calls the factory. The
            // check is strict: with 30 s, reads at 0 s, 20 s and 45 s call the factory at 0 s and
            // 45 s only.
            if (now - _lastInvalidationTimeStamp > _invalidationInterval)
            {
                _cachedValue = _getValue();
                _lastInvalidationTimeStamp = now;
            }

            return _cachedValue;
        }
    }

    public static TimeSpan DefaultInvalidationInterval => TimeSpan.FromSeconds(30);

    private readonly Func<T> _getValue;
    private readonly TimeSpan _invalidationInterval;
    private T _cachedValue;
    private DateTime _lastInvalidationTimeStamp = DateTime.MinValue;
}
