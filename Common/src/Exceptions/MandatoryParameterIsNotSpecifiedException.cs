/*
 * Raised for a missing required parameter; the message is built from its name alone.
 */
using System;

namespace Common.Exceptions
{
    public class MandatoryParameterIsNotSpecifiedException : Exception
    {
        public MandatoryParameterIsNotSpecifiedException(string paramName)
            : base($"Mandatory parameter '{paramName}' is not specified")
        {
        }
    }
}
