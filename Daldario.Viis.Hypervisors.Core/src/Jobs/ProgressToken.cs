/*
 * Holds a progress value under a lock and raises ProgressChanged on every set, even one that does
 * not change the value.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.Jobs;

public class ProgressToken
{
    public event Action<int> ProgressChanged = _ => { };

    public int Progress
    {
        get
        {
            lock (_syncRoot)
            {
                return _progress;
            }
        }
        set
        {
            lock (_syncRoot)
            {
                _progress = value;
                // Handlers run while the lock is held.
                ProgressChanged?.Invoke(value);
            }
        }
    }

    private readonly object _syncRoot = new();
    private int _progress = 0;
}
