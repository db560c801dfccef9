/*
 * Turns failures into results. Handle maps any exception from the getter through a fallback.
 * ForEach returns the first item whose getter succeeds, skips items whose exception some handler
 * accepts, and rethrows the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Core.ExceptionHandling;

public static class ExceptionSafeHandler
{
    public static TResult Handle<TResult>(
        Func<TResult> getResult,
        Func<Exception, TResult> onActionFailed)
    {
        try
        {
            return getResult();
        }
        catch (Exception exception)
        {
            return onActionFailed(exception);
        }
    }

    public static TResult ForEach<TItem, TResult>(
        IEnumerable<TItem> items,
        Func<TItem, TResult> getResult,
        IList<IExceptionHandler> exceptionHandlers,
        Func<TResult> whenEachHasFailed)
    {
        foreach (var item in items)
        {
            try
            {
                return getResult(item);
            }
            catch (Exception exception)
            {
                // Any stops at the first handler that returns true, so later handlers never see
                // that exception.
                if (exceptionHandlers.Any(handler => handler.Handle(exception)))
                {
                    continue;
                }

                throw;
            }
        }

        // Also reached when items is empty.
        return whenEachHasFailed();
    }
}
