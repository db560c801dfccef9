using System;

namespace Daldario.Ksc.Management.Interfaces.Exceptions;

/// <summary>
/// Represents that the user already exist on the KSC side.
/// </summary>
public class KscServiceUserAlreadyExistsException : Exception
{
    public KscServiceUserAlreadyExistsException()
    {
    }

    /// <summary>
    /// The message is empty here, so any server detail about the duplicate is in InnerException.
    /// </summary>
    public KscServiceUserAlreadyExistsException(Exception inner)
     : base(string.Empty, inner)
    {
    }
}
