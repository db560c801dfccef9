/*
 * Signals an unknown user name, keeping it in Data under "username". UserName reads it back and
 * gives null if that entry is missing or null.
 */
using System;

namespace webapi.Exceptions
{
  public sealed class UnknownUsernameException : Exception
  {
    public string UserName
    {
      get { return this.Data["username"]?.ToString(); }
    }

    public UnknownUsernameException(string username)
      : base($"Unknown user name: '{username}'.")
    {
      this.Data["username"] = username;
    }
  }
}
