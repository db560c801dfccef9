using System;

namespace Daldario.Ksc.Management.Interfaces.Exceptions;

/// <summary>
/// Represents errors that are occur during connection initialization.
/// </summary>
public class KscServiceConnectionException : Exception
{
    public KscServiceConnectionException()
    {
    }

    /// <summary>
    /// The message is set to an empty string, so callers must read InnerException for the
    /// connection failure details.
    /// </summary>
    public KscServiceConnectionException(Exception inner)
        : base(string.Empty, inner)
    {
    }
}
