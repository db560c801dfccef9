/*
 * Builds an exception whose message reads "Command '<command>' has failed. <message>", optionally
 * wrapping an inner exception.
 */
using System;

namespace Daldario.Unix.Ssh.Exceptions;

public class SshCommandException : Exception
{
    public SshCommandException(string failedCommand, string message, Exception innerException = null)
        : base(
            string.Format("Command '{0}' has failed. {1}", failedCommand, message),
            innerException)
    {
    }
}
