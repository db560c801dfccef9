using System;

namespace Daldario.Ksc.Management.Interfaces.Exceptions;

/// <summary>
/// Represents the error of data serialization/deserialization.
/// </summary>
public class KscServiceProtocolException : Exception
{
    public KscServiceProtocolException()
    {
    }

    /// <summary>
    /// An empty message is stored; the serialization error is kept only as InnerException.
    /// </summary>
    public KscServiceProtocolException(Exception inner)
        : base(string.Empty, inner)
    {
    }
}
