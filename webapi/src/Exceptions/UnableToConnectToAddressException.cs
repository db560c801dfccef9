/*
 * Signals a failed connection, wrapping the underlying cause as the inner exception.
 */
using System;

namespace webapi.Exceptions
{
  internal sealed class UnableToConnectToAddressException : Exception
  {
    public UnableToConnectToAddressException(string address, Exception inner)
      : base($"Unable to connect to the specified address: '{address}'.", inner)
    {
      // Kept in Data as well, so handlers can read the address without parsing the message.
      this.Data["address"] = address;
    }
  }
}
