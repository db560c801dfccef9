/*
 * Turns an SSH command result into plain output or an exception. Any non-empty stderr counts as
 * failure and raises SshCommandException with the command and the stderr text. Null or empty
 * stderr returns stdout. GetCommandResultOrThrow first picks SudoRunCommand or RunCommand.
 */
using Daldario.Unix.Ssh.Common;
using Daldario.Unix.Ssh.Exceptions;

namespace Daldario.Unix.Ssh.Extensions;

public static class SshClientExtensions
{
    public static string GetCommandResultOrThrow(this ISshClient sshClient, string command, bool executeThroughSudo = false)
    {
        return (executeThroughSudo
                ? sshClient.SudoRunCommand(command)
                : sshClient.RunCommand(command))
            .GetResultOrThrow();
    }

    public static string GetResultOrThrow(this SshCommandResult commandResult)
    {
        var errorStreamOutput = commandResult.ErrorStreamOutput;
        if (!string.IsNullOrEmpty(errorStreamOutput))
        {
            throw new SshCommandException(commandResult.Command, errorStreamOutput);
        }

        return commandResult.StandardStreamOutput;
    }
}
