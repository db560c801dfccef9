/*
 * Holds a command's text with its captured standard and error output; SshClient fills Command with
 * either the sanitized text or the caller's command.
 */
namespace Daldario.Unix.Ssh.Common
{
    public class SshCommandResult
    {
        public SshCommandResult(string command, string standardStreamOutput, string errorStreamOutput)
        {
            Command = command;
            StandardStreamOutput = standardStreamOutput;
            ErrorStreamOutput = errorStreamOutput;
        }

        public string Command { get; }

        public string StandardStreamOutput { get; }

        public string ErrorStreamOutput { get; }
    }
}
