using System;

namespace Daldario.Ksc.Management.Interfaces.Exceptions;

/// <summary>
/// Represents the error due to invalid authentication credentials.
/// </summary>
public class KscServiceUnauthorizedException : Exception
{
    public KscServiceUnauthorizedException()
    {
    }

    /// <summary>
    /// This passes an empty message, so credential failure details are available only through
    /// InnerException.
    /// </summary>
    public KscServiceUnauthorizedException(Exception inner)
        : base(string.Empty, inner)
    {
    }
}
