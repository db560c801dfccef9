/*
 * Format error for an address parameter. The rejected value is quoted in the message, which is
 * passed to the base exception with the parameter name.
 */
using Common.Exceptions;
using System;

namespace webapi.Exceptions
{
  internal class InvalidAddressFormatException : InvalidParameterFormatException
  {
    public InvalidAddressFormatException(string parameterName, string parameterValue, Exception inner = null)
      : base(parameterName, $"'{parameterValue}' is not a valid address.", inner)
    { }
  }
}
