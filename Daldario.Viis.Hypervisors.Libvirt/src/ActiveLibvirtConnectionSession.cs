/*
 * Opens and holds an SSH-backed session to a libvirt host that runs uploaded helper scripts.
 * Initialize resolves the host, connects with sudo and fingerprint checking, creates a remote temp
 * root directory, uploads every declared script there, builds the session and probes it with the
 * virsh version script before returning it. The base class then routes script runs through
 * ExecuteViaSshCore, which reuses the single client held in _sshClient. The close and dispose
 * hooks release that client only for a root session.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using Common.Extensions;
using Daldario.Unix.Ssh.Common;
using Daldario.Unix.Ssh.Exceptions;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions.XDocumentParsing;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    public class ActiveLibvirtConnectionSession : ScriptsExecutionSessionBase
    {
        /// <summary>
        /// Connected client received from Initialize; the post-close and post-dispose hooks are the
        /// only places that release it.
        /// </summary>
        private readonly ISshClient _sshClient;

        /// <summary>
        /// Every script the session can run. Initialize uploads exactly this set and the same set
        /// is handed to the base class, so a script added here is both uploaded and runnable.
        /// </summary>
        public static readonly ImmutableArray<IConnectionSessionScriptDeclaration> DeclarationsOfSupportedScripts =
            ImmutableArray.Create<IConnectionSessionScriptDeclaration>(
                new GetVirshVersionScript(),
                new GetVmNamesScript(),
                new GetVmInformationScript(),
                new GetNetworkAdaptersScript(),
                new GetNamedNetworksScript(),
                new GetCapabilitiesScript(),
                new GetActivePoolTitlesScript(),
                new GetPoolInformationScript(),
                new GetRamInfoScript(),
                new GetVmStateScript(),
                new ChangeVmStateScript(),
                new GetMacToIpMappingScript(),
                new DeleteArpEntryScript(),
                new GetArpIpAddressesScript(),
                new DefineSvmDomainScript(),
                new UndefineDomainScript()
            );

        /// <summary>
        /// Returns a ready, probed session or throws; on any failure after connecting, the SSH
        /// client is disposed before the exception is rethrown.
        /// </summary>
        public static ActiveLibvirtConnectionSession Initialize(
            LibvirtConnectionSettings connectionSettings,
            ISshClientFactory sshClientFactory,
            IComponentLogger parentComponentLogger)
        {
            var addressResolver = new NetworkAddressResolver();

            var indirectHostAddress = connectionSettings.Address.Host;
            // The connection targets the resolved IP, while the original host text is passed
            // separately as originalAddress.
            var resolvedIp = addressResolver.ResolveToIpAddress(indirectHostAddress);
            // An unresolvable host stops here with a diagnostics exception carrying the host text,
            // before any connection is attempted.
            if (!resolvedIp.HasValue)
            {
                throw new ParametrizedDiagnosticsException(ParametrizedProblemCodes.FailedToResolveHostAddress,
                    indirectHostAddress.AsString);
            }

            var sshClient = sshClientFactory.GetConnected(
                resolvedIp.Value.ToString(),
                connectionSettings.Address.Port,
                connectionSettings.CredentialSettings.UserName,
                connectionSettings.CredentialSettings.Password,
                useSudoAsPrivilegedExecutor: true,
                originalAddress: indirectHostAddress.AsString,
                checkKeyFingerprint: true,
                logger: parentComponentLogger);

            try
            {
                // All later script uploads and runs use this directory as the session root.
                var rootDirectory =
                    RemoteFileSystemManager.CreateRootTempDirectory(sshClient);

                parentComponentLogger.Debug("Session root directory has been created at: " +
                                            rootDirectory);

                // Blocks until the uploads finish; a failed upload is logged and thrown, and the
                // outer catch then disposes the client.
                ScriptsUploader.UploadScripts(DeclarationsOfSupportedScripts, rootDirectory, rootDirectory, sshClient)
                    .WaitCompletion().LogAndThrowIfFailed(parentComponentLogger);

                var activeLibvirtSession = new ActiveLibvirtConnectionSession(
                    sshClient,
                    resolvedIp,
                    rootDirectory,
                    DeclarationsOfSupportedScripts,
                    parentComponentLogger);

                try
                {
                    // The version query works as a liveness probe: an SSH command failure here
                    // means the host answered but the virtualization software did not, and it is
                    // reported under its own problem code.
                    activeLibvirtSession.RunScript<GetVirshVersionScript>();
                }
                catch (SshCommandException ex)
                {
                    throw new DiagnosticsException(ProblemCodes.VirtualizationSoftwareProvidesNoResponseDueToIllegalState, ex);
                }

                return activeLibvirtSession;
            }
            catch (Exception)
            {
                // The client is disposed even when the session object already exists, because the
                // caller never receives that session.
                sshClient.Dispose();
                throw;
            }
        }

        private ActiveLibvirtConnectionSession(
            ISshClient connectedSshClient,
            IPAddress hostIpAddress,
            UnixPath sessionRootPath,
            IEnumerable<IConnectionSessionScriptDeclaration> supportedScripts,
            IComponentLogger parentComponentLogger)
            : base(
                sessionRootPath,
                supportedScripts.Cast<IScriptDeclaration>().ToReadOnlyCollection(),
                parentComponentLogger)
        {
            _sshClient = connectedSshClient;

            HostIpAddress = hostIpAddress;
        }

        public IPAddress HostIpAddress { get; }

        /// <summary>
        /// Every SSH operation from the base class runs on this one connected client.
        /// </summary>
        protected override TResult ExecuteViaSshCore<TResult>(Func<ISshClient, TResult> functionToPerform)
        {
            return functionToPerform(_sshClient);
        }

        protected override bool VerifySessionIsActive() => _sshClient.IsConnected;

        protected override Action PostCloseAction => () =>
        {
            // Disconnects only a root session closed without abruptions; in any other case the
            // client stays connected.
            if (!CheckForAbsenseOfAbruptions() || !IsRootSession)
            {
                return;
            }

            _sshClient.Disconnect();
        };

        protected override Action PostDisposeAction => () =>
        {
            // A non-root session returns here and leaves the client undisposed.
            if (!IsRootSession)
            {
                return;
            }

            _sshClient.Dispose();
        };
    }
}
