/*
 * Exception for rejected credentials, wrapping a message and the underlying failure that caused
 * it.
 */
namespace Daldario.Viis.Hypervisors.Core.Exceptions
{
    using System;

    [Serializable]
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
