using System;

namespace Daldario.Ksc.Management.Interfaces.Exceptions;

/// <summary>
/// Represents errors related to err notConfigured error.
/// </summary>
public class KscServiceNotConfiguredException : Exception
{
    public KscServiceNotConfiguredException()
    {
    }

    /// <summary>
    /// An empty message is passed, so Message never carries the reason; inspect InnerException
    /// instead.
    /// </summary>
    public KscServiceNotConfiguredException(Exception inner)
        : base(string.Empty, inner)
    {
    }
}
