/*
 * Fills a caller-owned cache slot passed by ref: an empty slot runs the factory and stores its
 * result, and a filled slot is returned as is. In the reference-type overload a null result leaves
 * the slot empty, so the next call runs the factory again.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core;

public static class CachedValueContext
{
     public static TResult GetValue<TResult>(ref TResult? cachedResult, Func<TResult> getResult)
        where TResult : class
    {
        if (cachedResult != null)
        {
            return cachedResult;
        }

        cachedResult = getResult();
        return cachedResult;
    }

    public static TResult GetValue<TResult>(ref TResult? cachedResult, Func<TResult> getResult)
        where TResult : struct
    {
        if (cachedResult.HasValue)
        {
            return cachedResult.Value;
        }

        var result = getResult();
        cachedResult = result;

        return result;
    }
}
