/*
 * Wraps an existing scripts execution session in a Proxmox session that is rooted at a named
 * directory and limited to the gzip decompression and LVM device path scripts. Initialize builds
 * the session, uploads those scripts into its root directory and blocks until the upload finishes.
 * A failed upload is logged and thrown, so any session Initialize returns already has its scripts
 * in place.
 */
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Proxmox.Scripts;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Proxmox.Deployment
{
    public class ProxmoxDeploymentSession : ScriptsExecutionSessionBase
    {
        public static readonly ImmutableArray<IDeploymentSessionScriptDeclaration> DeclarationsOfSupportedScripts =
            ImmutableArray.Create<IDeploymentSessionScriptDeclaration>(
                new DecompressGzScript(),
                new GetLvmDevicePathScript()
            );

        public static ProxmoxDeploymentSession Initialize(ScriptsExecutionSessionBase scriptsExecutionSession, string sessionRootDirectoryName, IComponentLogger parentComponentLogger)
        {
            var session = new ProxmoxDeploymentSession(sessionRootDirectoryName, scriptsExecutionSession, DeclarationsOfSupportedScripts);

            ScriptsUploader
                .UploadScripts(DeclarationsOfSupportedScripts, session.SessionRootDirectory, scriptsExecutionSession)
                .WaitCompletion()
                .LogAndThrowIfFailed(parentComponentLogger);

            return session;
        }

        /// <summary>
        /// Private, so sessions are created only through Initialize; the declarations are cast to
        /// the base script interface that the base class takes.
        /// </summary>
        private ProxmoxDeploymentSession(string sessionRootDirectoryName, ActiveKvmSessionBase parentSession,
            IEnumerable<IDeploymentSessionScriptDeclaration> supportedScripts) :
            base(sessionRootDirectoryName, parentSession, supportedScripts.Cast<IScriptDeclaration>().ToReadOnlyCollection())
        {
        }
    }
}
