/*
 * Guard and error helpers. Condition and null checks throw a given or newly built exception, one
 * variant logs the exception with the current call stack before throwing, and a wrapper logs both
 * null results and exceptions and returns null.
 */
using System;
using System.Diagnostics;
using System.Text;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Core.ExceptionHandling;

public static class ThrowHelper
{
    public static void LogErrorAndThrow<TException>(IComponentLogger logger, TException exceptionToThrow)
        where TException : Exception
    {
        // The log entry holds the exception text, a STACK TRACE marker and one line per frame of
        // the stack at this call, which includes LogErrorAndThrow itself.
        var message = new StringBuilder();
        message.AppendLine(exceptionToThrow.ToString());
        message.AppendLine("STACK TRACE:");
            
        var stackTrace = new StackTrace();
        var stackTraceStr = PublishStackTrace(stackTrace);
        message.AppendLine(stackTraceStr);
        
        logger.Error(message.ToString());
            
        throw exceptionToThrow;
    }

    public static TItem CheckNotNull<TItem>(TItem? itemToCheck, string message) where TItem : class
    {
        // A null item throws NullReferenceException carrying message, so the returned value is
        // known to be non-null.
        CheckCondition<NullReferenceException>(itemToCheck != null, message);
        return itemToCheck!;
    }

    public static TResult GetNotNull<TResult>(
        Func<TResult?> getResult,
        string errorMessage) where TResult : class
    {
        var result = getResult();
        return CheckNotNull(result, errorMessage);
    }

    public static TItem CheckNotNull<TItem, TException>(TItem? itemToCheck, TException exceptionToThrow)
        where TItem : class
        where TException : Exception
    {
        CheckCondition(itemToCheck != null, exceptionToThrow);
        return itemToCheck!;
    }

    public static void CheckCondition<T>(bool condition, T exceptionToThrow)
        where T : Exception
    {
        if (condition)
        {
            return;
        }

        throw exceptionToThrow;
    }

    /// <summary>
    /// The exception is built only on failure, through ThrowException, so a passing check allocates
    /// nothing.
    /// </summary>
    public static void CheckCondition<T>(bool condition, string message)
        where T : Exception, new()
    {
        if (condition)
        {
            return;
        }

        ThrowException<T>(message);
    }
    
    /// <summary>
    /// Never throws for getter failures. A null result is logged with nullErrorMessage and
    /// returned, and an exception is logged with its full text before null is returned, so callers
    /// can't tell the two apart by the result.
    /// </summary>
    public static TResult? SuppressExceptions<TResult>(
        Func<TResult?> getResult,
        string nullErrorMessage,
        IComponentLogger logger) where TResult : class
    {
        try
        {
            var result = getResult();
            if (result == null)
            {
                logger.Error(nullErrorMessage);
            }

            return result;
        }
        catch (Exception exception)
        {
            logger.Error(exception.ToString());
        }

        return null;
    }

    private static void ThrowException<T>(string message)
        where T : Exception, new()
    {
        try
        {
            // Tries a constructor that takes the message string first. When T has none, Activator
            // raises MissingMethodException and the parameterless constructor required by new() is
            // used, which drops the message.
            throw (T) Activator.CreateInstance(typeof(T), message)!;
        }
        catch (MissingMethodException)
        {
            throw Activator.CreateInstance<T>();
        }
    }
    
    private static string PublishStackTrace(StackTrace stackTrace)
    {
        var message = new StringBuilder();
        var frames = stackTrace.GetFrames();
        if (frames != null)
        {
            foreach (var methodInfo in frames)
            {
                var stackMethodInfo = methodInfo.GetMethod();
                // Writes each frame as DeclaringType.MethodName(...), without argument values or
                // file positions.
                message.AppendLine(stackMethodInfo.DeclaringType + "." + stackMethodInfo.Name + "(...)");
            }
        }

        return message.ToString();
    }
}
