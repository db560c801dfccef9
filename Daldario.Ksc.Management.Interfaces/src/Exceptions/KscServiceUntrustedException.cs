/*
 * Defines an exception with no message of its own, optionally wrapping an inner exception.
 */
using System;

namespace Daldario.Ksc.Management.Interfaces.Exceptions;

public class KscServiceUntrustedException : Exception
{
    public KscServiceUntrustedException()
    {
    }

    /// <summary>
    /// Sets the message to an empty string, so only InnerException holds the cause.
    /// </summary>
    public KscServiceUntrustedException(Exception inner)
        : base(string.Empty, inner)
    {
    }
}
