/*
 * Exception with a fixed message for a user missing from sudoers, optionally wrapping a cause.
 */
using System;

namespace Daldario.VIIS.Ssh;

public sealed class UserNotSudoerException : Exception
{
    #region Constructors

    public UserNotSudoerException(Exception innerException = null) : base("The user is not in the sudoers file", innerException)
    {
    }
    #endregion
}
