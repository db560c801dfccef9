/*
 * Creates connected SSH clients using password or private-key authentication. Both calls take the
 * server address, an optional port, the user name, a flag to use sudo for privileged execution,
 * the original address, a flag to check the key fingerprint, and a logger.
 */
using Daldario.Unix.Ssh.Common;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Core.Interfaces
{
    public interface ISshClientFactory
    {
        /// <summary>
        /// Only the password variant takes a retry count, which defaults to null when omitted.
        /// </summary>
        ISshClient GetConnected(
            string serverAddress,
            Maybe<ServicePort> port,
            string userName,
            string password,
            bool useSudoAsPrivilegedExecutor,
            string originalAddress,
            bool checkKeyFingerprint,
            IComponentLogger logger,
            uint? retriesCount = null);

        ISshClient GetConnectedWithPrivateKeyAuthentication(
            string serverAddress,
            Maybe<ServicePort> port,
            string userName,
            string privateKey,
            bool useSudoAsPrivilegedExecutor,
            string originalAddress,
            bool checkKeyFingerprint,
            IComponentLogger logger);
    }
}
