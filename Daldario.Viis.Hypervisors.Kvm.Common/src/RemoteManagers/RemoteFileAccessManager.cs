namespace Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers
{
    using System;
    using Daldario.Unix.Ssh.Common;
    using Daldario.Unix.Ssh.Extensions;
    using Daldario.VIIS.Logging;

    /// <summary>
    /// Результат выполнения не логируется, вспомогательный класс SshClient обеспечивает логированию в куда более дружественном виде,
    /// чем связка stdout+stderr но туда результат команд уже логируется
    /// </summary>
    public static class RemoteFileAccessManager
    {
        public static void ChangeFileOwner(UnixPath filePath, ActiveKvmSessionBase activeKvmSession, string user = null, string group = null)
        {
            // With neither user nor group given there is nothing to change, so no remote command
            // is sent.
            if (user == null && group == null)
            {
                return;
            }

            // Only the trailing colon is trimmed: user "root" with no group gives "root", group
            // only gives ":root", and both give "root:root".
            var newFileOwner = $"{user ?? string.Empty}:{group ?? string.Empty}".TrimEnd(':');

            activeKvmSession.ExecuteViaSsh(sshClient => { sshClient.GetCommandResultOrThrow(command: $"chown {ShellArgument.Quote(newFileOwner)} {ShellArgument.Quote(filePath)}", executeThroughSudo: true); });
        }

        /// <summary>
        /// Mode 555 gives read and execute to owner, group and others, with no write bit for
        /// anyone.
        /// </summary>
        public static void SetReadExecutePermissionsToEveryone(UnixPath filePath, ISshClient connectedSshClient)
        {
            connectedSshClient.GetCommandResultOrThrow(command: $"chmod 555 {ShellArgument.Quote(filePath)}", executeThroughSudo: true);
        }
    }
}
