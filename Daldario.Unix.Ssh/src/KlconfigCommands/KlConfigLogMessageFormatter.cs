namespace Daldario.Unix.Ssh.KlconfigCommands;

public static class KlConfigLogMessageFormatter
{
    /// <summary>
    /// The command line only: answers given on the command's input (passwords) are left out.
    /// </summary>
    public static string GetKlConfigLogMessage(ISshCommand command)
    {
        return $"Processing klconfig command: {command.ShellCommand}";
    }
}
