/*
 * Signals a parameter in the wrong format; the message and the inner exception go to the base.
 */
using System;

namespace Common.Exceptions
{
    public class InvalidParameterFormatException : Exception
    {
        public InvalidParameterFormatException(string paramName, string message, Exception? inner = null)
            : base(message, inner)
        {
        }
    }
}
