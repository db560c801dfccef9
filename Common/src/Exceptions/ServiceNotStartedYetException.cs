/*
 * Raised when a service is used before it starts; the message names the service.
 */
using System;

namespace Common.Exceptions
{
    public class ServiceNotStartedYetException : Exception
    {
        public ServiceNotStartedYetException(string serviceName)
            : base($"Service '{serviceName}' is not started yet")
        {
        }
    }
}
