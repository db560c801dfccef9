/*
 * Holds a command's filtered text along with its standard and error output. GetResultOrThrow
 * treats any error output as failure and raises an exception that carries the whole result.
 */
using System;

namespace Daldario.VIIS.Ssh;

public class SshCommandException : Exception
{
    public SshCommandResult CommandResult { get; }

    public SshCommandException(SshCommandResult commandResult = null, string message = null, Exception innerException = null) : base(message, innerException)
    {
        CommandResult = commandResult;
    }
}

public class SshCommandResult
{
    #region Public Properties

    public string Command { get; }
    public string StandardStreamOutput { get; }
    public string ErrorStreamOutput { get; }

    public SshCommandResult(string command, string standardStreamOutput, string errorStreamOutput)
    {
        Command = command;
        StandardStreamOutput = standardStreamOutput;
        ErrorStreamOutput = errorStreamOutput;
    }

    /// <summary>
    /// Exit status isn't considered. Any non-empty stderr throws, even if the command succeeded.
    /// Null or empty stderr returns stdout.
    /// </summary>
    public string GetResultOrThrow()
    {
        if (!string.IsNullOrEmpty(ErrorStreamOutput))
        {
            throw new SshCommandException(this, $"Command \"{Command}\" has failed with the following error: {ErrorStreamOutput}");
        }

        return StandardStreamOutput;
    }
    #endregion
}
