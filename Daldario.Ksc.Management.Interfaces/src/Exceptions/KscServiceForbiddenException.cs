using System;

namespace Daldario.Ksc.Management.Interfaces.Exceptions;

/// <summary>
/// Represents insufficient user rights error.
/// </summary>
public class KscServiceForbiddenException : Exception
{
    public KscServiceForbiddenException()
    {
    }

    /// <summary>
    /// The message stays empty here; the underlying cause is kept only in InnerException.
    /// </summary>
    public KscServiceForbiddenException(Exception inner)
        : base(string.Empty, inner)
    {
    }
}
