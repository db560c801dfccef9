/*
 * Reads remote files and tests their state over SSH, quoting each path with ShellArgument.Quote so
 * that a path such as a'b is sent as 'a'\''b'.
 */
namespace Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers
{
    using Daldario.Unix.Ssh.Extensions;
    using System;

    public static class RemoteFileContentManager
    {
        private const string FileExistsFlag = "exists";
        private const string FileIsEmptyFlag = "empty";

        public static string ReadFileContent(UnixPath filePath, ActiveKvmSessionBase activeKvmSession)
        {
            var readFileContentCommand = $"cat {ShellArgument.Quote(filePath)}";

            return activeKvmSession.ExecuteViaSsh(sshClient => sshClient.GetCommandResultOrThrow(readFileContentCommand));
        }

        public static bool FileExists(UnixPath filePath, ActiveKvmSessionBase activeKvmSession)
        {
            // The flag is echoed without a newline, and only when the path is a regular file, so
            // an exact ordinal match means it exists.
            var testFileExistsCommand = $"[ -f {ShellArgument.Quote(filePath)} ] && (echo -n '{FileExistsFlag}';)";

            var commandOutput = activeKvmSession.ExecuteViaSsh(sshClient => sshClient.GetCommandResultOrThrow(testFileExistsCommand));

            return commandOutput.Equals(FileExistsFlag, StringComparison.Ordinal);
        }

        public static bool IsFileEmpty(UnixPath filePath, ActiveKvmSessionBase activeKvmSession)
        {
            // -s is true only for an existing, non-empty file, so a missing file also prints the
            // flag and is reported as empty.
            var testFileIsEmptyCommand = $"[ -s {ShellArgument.Quote(filePath)} ] || (echo -n '{FileIsEmptyFlag}';)";

            var commandOutput = activeKvmSession.ExecuteViaSsh(sshClient => sshClient.GetCommandResultOrThrow(testFileIsEmptyCommand));

            return commandOutput.Equals(FileIsEmptyFlag, StringComparison.Ordinal);
        }
    }
}
