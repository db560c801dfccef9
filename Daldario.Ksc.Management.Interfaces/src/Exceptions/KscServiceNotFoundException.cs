using System;

namespace Daldario.Ksc.Management.Interfaces.Exceptions;

/// <summary>
/// Represents that the entity is not find on the KSC side.
/// </summary>
public class KscServiceNotFoundException : Exception
{
    public KscServiceNotFoundException()
    {
    }

    /// <summary>
    /// The message is deliberately empty, so the not-found details live only in InnerException.
    /// </summary>
    public KscServiceNotFoundException(Exception inner)
     : base(string.Empty, inner)
    {
    }
}
