/*
 * Carries SSH connection failures. One constructor records only whether authentication failed and
 * reuses the inner exception's message. The other records an SshErrorCode and a SocketError with a
 * given message. Properties a constructor does not set keep their defaults: false, NoneError or
 * SocketError.Success.
 */
using System;
using System.Net.Sockets;

namespace Daldario.Unix.Ssh.Exceptions
{
    public class SshException : ApplicationException
    {
        public SshException(bool isAuthenticationError, Exception innerException) : base(innerException.Message,
            innerException)
        {
            IsAuthenticationError = isAuthenticationError;
        }

        public SshException(SshErrorCode sshErrorCode, SocketError socketErrorCode, string message,
            Exception innerException) : base(message, innerException)
        {
            SshErrorCode = sshErrorCode;
            SocketErrorCode = socketErrorCode;
        }

        public bool IsAuthenticationError { get; }

        public SshErrorCode SshErrorCode { get; }

        public SocketError SocketErrorCode { get; }
    }
}
