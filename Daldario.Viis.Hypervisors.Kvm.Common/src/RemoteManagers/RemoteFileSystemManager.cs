/*
 * Remote file system operations run as single shell commands over SSH, either through a KVM
 * session or through an already connected client. The existence checks echo a fixed flag only when
 * a test succeeds and then compare the output ordinally. Paths are single-quoted by
 * ShellArgument.Quote. Whether sudo is used depends on the method: some take a flag, while
 * DirectoryExistsAt and MoveFile always use sudo.
 */
namespace Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers
{
    using System;
    using Daldario.Unix.Ssh.Common;
    using Daldario.Unix.Ssh.Extensions;
    using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
    using Daldario.VIIS.Logging;

    public static class RemoteFileSystemManager
    {
        private const string NodeExistanceFlag = "exist";

        /// <summary>
        /// Результат выполнения не логируется, вспомогательный класс SshClient обеспечивает
        /// логированию в куда более дружественном виде, чем связка stdout+stderr
        /// </summary>
        public static void EnsureDirectoryExistsAt(UnixPath directoryPath, ISshClient connectedSshClient, bool executeThroughSudo = true)
        {
            // Check then create: the existence test always runs through sudo, whatever
            // executeThroughSudo says for the mkdir.
            if (!DirectoryExistsAt(directoryPath, connectedSshClient))
            {
                CreateDirectory(directoryPath, connectedSshClient, executeThroughSudo);
            }
        }

        public static void CreateEmptyFile(UnixPath filePath, ActiveKvmSessionBase activeKvmSession, bool executeThroughSudo = false)
        {
            activeKvmSession.ExecuteViaSsh(sshClient => { sshClient.GetCommandResultOrThrow(command: $"touch {ShellArgument.Quote(filePath)}", executeThroughSudo: executeThroughSudo); });
        }

        public static UnixPath CreateRootTempDirectory(ISshClient connectedSshClient)
        {
            // The template is the temp directory path plus "svm_deployment.XXXXXXXXXX"; mktemp -d
            // fills in the X characters and creates the directory.
            UnixPath tempDirectoryPathTemplate = UnixPath.Combine(UnixEnvironment.TempDirectoryPath, KvmDeploymentConstants.DeploymentSessionRootDirectoryNameTemplate);

            // The command substitution captures the path that mktemp prints, and echo -n leaves
            // out the trailing newline, so the output is the bare path.
            var createTempRootDirectoryCommand = $"echo -n \"$(mktemp -d {tempDirectoryPathTemplate})\"";

            return new UnixPath(connectedSshClient.GetCommandResultOrThrow(createTempRootDirectoryCommand));
        }

        public static void RemoveFile(UnixPath filePath, ActiveKvmSessionBase activeKvmSession, bool executeThroughSudo = false)
        {
            // Because of -f, a missing file is not an error.
            activeKvmSession.ExecuteViaSsh(sshClient => { sshClient.GetCommandResultOrThrow(command: $"rm -f {ShellArgument.Quote(filePath)}", executeThroughSudo: executeThroughSudo); });
        }

        public static void RemoveDirectory(UnixPath directoryPath, ActiveKvmSessionBase activeKvmSession, bool executeThroughSudo = false)
        {
            // Removes the whole tree recursively; -f suppresses errors for a missing path.
            activeKvmSession.ExecuteViaSsh(sshClient => { sshClient.GetCommandResultOrThrow(command: $"rm -rf {ShellArgument.Quote(directoryPath)}", executeThroughSudo: executeThroughSudo); });
        }

        public static void MoveFile(UnixPath sourcePath, UnixPath destinationPath, ISshClient connectedSshClient)
        {
            connectedSshClient.GetCommandResultOrThrow(command: $"mv {ShellArgument.Quote(sourcePath)} {ShellArgument.Quote(destinationPath)}", executeThroughSudo: true);
        }

        public static bool FileExistsAt(UnixPath filePath, ActiveKvmSessionBase activeKvmSession)
        {
            // -e accepts any kind of node, including directories, unlike the -f test in
            // RemoteFileContentManager.FileExists.
            return activeKvmSession.ExecuteViaSsh(sshClient => sshClient.GetCommandResultOrThrow(command: $"[ -e {ShellArgument.Quote(filePath)} ] && (echo -n '{NodeExistanceFlag}';)"))
                                   .Equals(NodeExistanceFlag, StringComparison.Ordinal);
        }

        public static bool BlockDeviceExistsAt(UnixPath blockDevicePath, ActiveKvmSessionBase activeKvmSession)
        {
            // -b is true only for a block special file.
            return activeKvmSession.ExecuteViaSsh(sshClient => sshClient.GetCommandResultOrThrow(command: $"[ -b {ShellArgument.Quote(blockDevicePath)} ] && (echo -n '{NodeExistanceFlag}';)"))
                                   .Equals(NodeExistanceFlag, StringComparison.Ordinal);
        }

        private static bool DirectoryExistsAt(UnixPath directoryPath, ISshClient connectedSshClient)
        {
            return connectedSshClient.GetCommandResultOrThrow(command: $"[ -d {ShellArgument.Quote(directoryPath)} ] && (echo -n '{NodeExistanceFlag}';)", executeThroughSudo: true)
                                     .Equals(NodeExistanceFlag, StringComparison.Ordinal);
        }

        private static void CreateDirectory(UnixPath directoryPath, ISshClient connectedSshClient, bool executeThroughSudo = true)
        {
            // -p also creates missing parent directories and does not fail if the directory
            // already exists.
            connectedSshClient.GetCommandResultOrThrow(command: $"mkdir -p {ShellArgument.Quote(directoryPath)}", executeThroughSudo: executeThroughSudo);
        }
    }
}
