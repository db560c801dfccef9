using System;

namespace Daldario.Ksc.Management.Interfaces.Exceptions;

/// <summary>
/// Represents violation of the password policy error.
/// </summary>
public class KscServicePasswordPolicyException : Exception
{
    public KscServicePasswordPolicyException()
    {
    }

    /// <summary>
    /// Message is empty after this constructor, so the policy violation text comes only from
    /// InnerException.
    /// </summary>
    public KscServicePasswordPolicyException(Exception inner)
        : base(string.Empty, inner)
    {
    }
}
