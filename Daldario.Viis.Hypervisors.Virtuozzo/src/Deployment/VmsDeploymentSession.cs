/*
 * Provides a script execution session on the VMS host over a single SSH connection. Initialize
 * resolves the host address to an IP address, connects as root with a private key, creates a
 * temporary root directory on the host, and builds the session around that directory with an empty
 * script declaration list. All SSH work the base class routes through ExecuteViaSshCore uses that
 * one client, and the session counts as active while the client is connected. Closing disconnects
 * the client only when CheckForAbsenseOfAbruptions returns true; disposing always disposes it.
 */
using Daldario.Unix.Ssh.Common;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.VIIS.Logging;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Deployment
{
    public class VmsDeploymentSession : ScriptsExecutionSessionBase
    {
        private readonly ISshClient _sshClient;

        /// <summary>
        /// Private, so sessions are created only through Initialize, which supplies an already
        /// connected client.
        /// </summary>
        private VmsDeploymentSession(UnixPath sessionRootDirectory, ISshClient sshClient, IComponentLogger parentComponentLogger) : base(sessionRootDirectory, Array.Empty<Kvm.Common.Scripts.IScriptDeclaration>().ToReadOnlyCollection(), parentComponentLogger)
        {
            _sshClient = sshClient;
        }
        
        public static VmsDeploymentSession Initialize(
            ISshClientFactory sshClientFactory,
            HostAddress hostAddress, 
            string privateKey,
            IComponentLogger parentComponentLogger)
        {
            const string userName =  "root";
            var sshClient = GetConnectedSshClient(sshClientFactory, hostAddress, userName, privateKey, parentComponentLogger);
            // The temporary directory is created over the connected client before the session
            // object exists, and it becomes the session's root.
            var rootTempDirectory = RemoteFileSystemManager.CreateRootTempDirectory(sshClient);
            parentComponentLogger.Debug($"Session root directory has been created at: {rootTempDirectory}");

            return new VmsDeploymentSession(rootTempDirectory, sshClient, parentComponentLogger);
        }
        
        protected override TResult ExecuteViaSshCore<TResult>(Func<ISshClient, TResult> functionToPerform)
        {
            // Each call gets the same client; nothing here reconnects it.
            return functionToPerform(_sshClient);
        }

        protected override bool VerifySessionIsActive()
        {
            return _sshClient.IsConnected;
        }
        
        protected override Action PostCloseAction => () =>
        {
            if (CheckForAbsenseOfAbruptions())
                _sshClient.Disconnect();
        };

        protected override Action PostDisposeAction => () => _sshClient.Dispose();
        
        private static ISshClient GetConnectedSshClient(ISshClientFactory sshClientFactory, HostAddress hostAddress, string username, string privateKey, IComponentLogger logger)
        {
            var networkAddressResolver = new NetworkAddressResolver();
            // If the address cannot be resolved to an IP, a ParametrizedDiagnosticsException with
            // VmsInvalidServerAddress and the original host string is thrown instead of attempting
            // a connection.
            var address = networkAddressResolver.ResolveToIpAddress(hostAddress);
            if (!address.HasValue)
            {
                throw new ParametrizedDiagnosticsException(ParametrizedProblemCodes.VmsInvalidServerAddress, hostAddress.AsString);
            }

            var ipAddress = address.Value.ToString();
            // Connects to the resolved IP, passes an empty Maybe for the port, and also passes the
            // original host string.
            return sshClientFactory.GetConnectedWithPrivateKeyAuthentication(ipAddress, new Maybe<ServicePort>(), username, privateKey, true, hostAddress.AsString, false, logger);
        }
    }
}
