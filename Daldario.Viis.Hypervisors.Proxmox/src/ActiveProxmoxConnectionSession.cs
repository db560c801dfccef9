/*
 * Opens an SSH connection to a Proxmox host, uploads the declared helper scripts into a new remote
 * temp directory, and wraps that connection in a script-execution session. Initialize resolves the
 * host to an IP, connects through the factory, uploads the scripts, and then hands the connected
 * client and remote root path to the private constructor. If the upload throws, the client is
 * disposed before the exception propagates. Afterwards the base class runs every SSH call over the
 * one shared client. Liveness is that client's IsConnected flag, closing may disconnect it, and
 * disposing disposes it.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Daldario.Unix.Ssh.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Proxmox.Settings;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox
{
    /// <summary>
    /// <inheritdoc cref="ScriptsExecutionSessionBase"/> 
    /// that represents active connection stuff using Proxmox.
    /// </summary>
    public class ActiveProxmoxConnectionSession : ScriptsExecutionSessionBase
    {
        /// <summary>
        /// Supported scripts.
        /// </summary>
        public static readonly ImmutableArray<IConnectionSessionScriptDeclaration> DeclarationsOfSupportedScripts = ImmutableArray.Create(
            new IConnectionSessionScriptDeclaration[]
            {
                new GetRamInfoScript()
            });

        /// <summary>
        /// The single connected client owned by this session from construction on. Script execution
        /// and the liveness check use it, and PostDisposeAction disposes it.
        /// </summary>
        private readonly ISshClient _sshClient;

        /// <summary>
        /// Initializes object instance with settings for IVI and Proxmox hypervisor.
        /// </summary>
        /// <param name="connectionSettings">The connection settings.</param>
        /// <param name="sshClientFactory">Factory for SSH clients.</param>
        /// <param name="parentComponentLogger">Logger for current instance.</param>
        /// <returns>Instance of <see cref="ActiveProxmoxConnectionSession"/>.</returns>
        public static ActiveProxmoxConnectionSession Initialize(ProxmoxConnectionSettings connectionSettings, ISshClientFactory sshClientFactory, IComponentLogger parentComponentLogger)
        {
            // Resolution happens before any connection exists, so an unresolvable host throws from
            // GetHostIpAddress with nothing to clean up.
            var resolvedHostIpAddress = GetHostIpAddress(connectionSettings.Address.Host);

            // Connects to the resolved IP text with an empty Maybe for the port. The original host
            // string goes in as a separate argument. From here until the constructor takes the
            // client, this method is responsible for disposing it.
            var sshClient = sshClientFactory.GetConnected(
                resolvedHostIpAddress.ToString(),
                new Maybe<ServicePort>(),
                connectionSettings.CredentialSettings.UserName,
                connectionSettings.CredentialSettings.Password,
                false,
                connectionSettings.Address.Host.AsString,
                true,
                parentComponentLogger);

            UnixPath sessionRootPath;
            try
            {
                // Creates the remote root directory and uploads the scripts. Any failure there,
                // including a failed upload turned into an exception, lands in the catch below.
                sessionRootPath = UploadSessionScripts(sshClient, parentComponentLogger);
            }
            catch
            {
                // Disposing before the bare throw keeps the connection from outliving a failed
                // initialization, and the bare throw keeps the original exception and stack trace.
                sshClient.Dispose();
                throw;
            }

            // Passes the same static DeclarationsOfSupportedScripts that was just uploaded, so the
            // scripts the base class knows about match the files under sessionRootPath.
            return new ActiveProxmoxConnectionSession(
                sshClient,
                sessionRootPath,
                DeclarationsOfSupportedScripts,
                parentComponentLogger);
        }

        private ActiveProxmoxConnectionSession(
            ISshClient connectedSshClient,
            UnixPath sessionRootPath,
            IEnumerable<IConnectionSessionScriptDeclaration> supportedScripts,
            IComponentLogger parentComponentLogger
        ) : base(sessionRootPath, supportedScripts.Cast<IScriptDeclaration>().ToReadOnlyCollection(), parentComponentLogger)
        {
            _sshClient = connectedSshClient;
        }

        /// <inheritdoc />
        protected override TResult ExecuteViaSshCore<TResult>(Func<ISshClient, TResult> functionToPerform)
        {
            // Runs the caller's function synchronously on the shared client and returns its result
            // unchanged.
            return functionToPerform(_sshClient);
        }

        /// <inheritdoc />
        protected override bool VerifySessionIsActive() => _sshClient.IsConnected;

        /// <inheritdoc />
        protected override Action PostCloseAction => () =>
        {
            // Disconnect is attempted only when the base check returns true. Disposal of the
            // client still happens separately in PostDisposeAction.
            if (CheckForAbsenseOfAbruptions())
            {
                _sshClient.Disconnect();
            }
        };

        /// <inheritdoc />
        protected override Action PostDisposeAction => () => { _sshClient.Dispose(); };

        private static UnixPath UploadSessionScripts(ISshClient connectedSshClient, IComponentLogger parentComponentLogger)
        {
            // The returned path is used both as the root argument and as the target argument of
            // UploadScripts, and is then returned to Initialize.
            var sessionRootPath = RemoteFileSystemManager.CreateRootTempDirectory(connectedSshClient);

            parentComponentLogger.Debug("Session root directory has been created at: " + sessionRootPath);

            // WaitCompletion blocks until the upload finishes, and LogAndThrowIfFailed turns a
            // failed result into a logged exception rather than a silent partial upload.
            ScriptsUploader
                .UploadScripts(DeclarationsOfSupportedScripts, sessionRootPath, sessionRootPath, connectedSshClient)
                .WaitCompletion()
                .LogAndThrowIfFailed(parentComponentLogger);

            return sessionRootPath;
        }

        private static IPAddress GetHostIpAddress(HostAddress hostAddress)
        {
            var hostResolver = new NetworkAddressResolver();
            var maybeHostIpAddress = hostResolver.ResolveToIpAddress(hostAddress);

            // An empty Maybe means the host could not be resolved. This is reported as
            // FailedToResolveHostAddress with the host's text as the parameter.
            if (!maybeHostIpAddress.HasValue)
            {
                throw new ParametrizedDiagnosticsException(
                    ParametrizedProblemCodes.FailedToResolveHostAddress,
                    hostAddress.AsString);
            }

            // The cast extracts the address from the Maybe, and it is reached only after HasValue
            // was checked.
            return (IPAddress)maybeHostIpAddress;
        }
    }
}
