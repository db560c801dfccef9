/*
 * Runs a callback for exceptions that are TException or derive from it, and returns true; any
 * other exception returns false untouched, so a caller can try another handler.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.ExceptionHandling;

public class ExceptionHandler<TException> : IExceptionHandler
    where TException : Exception
{
    public ExceptionHandler(Action<TException> handleException)
    {
        _handleException = handleException;
    }

    public bool Handle(Exception exception)
    {
        if (exception is not TException exceptionCasted)
        {
            return false;
        }

        _handleException(exceptionCasted);
        return true;
    }

    private readonly Action<TException> _handleException;
}
