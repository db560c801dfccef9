/*
 * A remote script session rooted in its own uniquely named directory, with a fixed set of libvirt
 * scripts. The constructor is private, so sessions come only from Initialize. Initialize builds
 * the session, creates its root directory over SSH, uploads every declared script, and waits for
 * the upload before returning it.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Daldario.Unix.Ssh.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Libvirt.Deployment
{
    public class LibvirtDeploymentSession : ScriptsExecutionSessionBase
    {
        /// <summary>
        /// The same eight declarations are uploaded by Initialize and given to the base class as
        /// the session's supported scripts. A new script must be added here to be both present on
        /// the host and known to the session.
        /// </summary>
        public static readonly ImmutableArray<IDeploymentSessionScriptDeclaration> DeclarationsOfSupportedScripts = ImmutableArray.Create(
            new IDeploymentSessionScriptDeclaration[]
            {
                new DecompressGzScript(),
                new GetCapabilitiesScript(),
                new DefineSvmDomainScript(),
                new CreateLvmVolumeScript(),
                new DeleteLvmVolumeScript(),
                new RefreshPoolScript(),
                new MakeVmAutostartableScript(),
                new UndefineDomainScript()
            });

        public static LibvirtDeploymentSession Initialize(ScriptsExecutionSessionBase scriptsExecutionSession,
            string sessionRootDirectoryName, IComponentLogger parentComponentLogger)
        {
            // With the name "deployment", the directory becomes "deployment_" followed by a random
            // file name, so each initialization uses a separate directory.
            var libvirtDeploymentSession = new LibvirtDeploymentSession(
                $"{sessionRootDirectoryName}_{UnixPath.GetRandomFileName()}",
                scriptsExecutionSession,
                DeclarationsOfSupportedScripts);

            // The directory must exist before uploading. It is made by the session's own account,
            // not through sudo, because the image is copied into it over SCP by that account.
            libvirtDeploymentSession.ExecuteViaSsh(sshClient =>
                RemoteFileSystemManager.EnsureDirectoryExistsAt(libvirtDeploymentSession.SessionRootDirectory,
                    sshClient, false));

            // Runs only after the directory exists. The upload job is waited on synchronously, and
            // a failure is logged with the caller's logger and thrown out of Initialize.
            ScriptsUploader.UploadScripts(DeclarationsOfSupportedScripts, libvirtDeploymentSession.SessionRootDirectory,
                    scriptsExecutionSession)
                .WaitCompletion()
                .LogAndThrowIfFailed(parentComponentLogger);

            return libvirtDeploymentSession;
        }

        private LibvirtDeploymentSession(string sessionRootDirectoryName,
            ActiveKvmSessionBase parentSession,
            IEnumerable<IDeploymentSessionScriptDeclaration> supportedScripts)
            : base(sessionRootDirectoryName, parentSession, supportedScripts.Cast<IScriptDeclaration>().ToReadOnlyCollection())
        {
        }
    }
}
