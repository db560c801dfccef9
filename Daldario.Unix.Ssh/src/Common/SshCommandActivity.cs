/*
 * Pairs one chunk of raw command output bytes with a flag telling whether it came from the error
 * stream.
 */
namespace Daldario.Unix.Ssh.Common
{
    public class SshCommandActivity
    {
        public SshCommandActivity(byte[] commandOutput, bool isErrorOutput)
        {
            CommandOutput = commandOutput;
            IsErrorOutput = isErrorOutput;
        }

        public byte[] CommandOutput { get; }

        public bool IsErrorOutput { get; }
    }
}
