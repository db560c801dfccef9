/*
 * Exception raised with a caller-supplied message when a connection attempt fails.
 */
namespace Daldario.Viis.Hypervisors.Core.Exceptions
{
    using System;

    [Serializable]
    public class ConnectionFailedException : Exception
    {
        public ConnectionFailedException(string message)
            : base(message)
        {
        }
    }
}
