/*
 * Builds a connected SSH client using either a password or a private key. Both public methods pass
 * a connect delegate to one private loop. The loop reuses a single SshClient for every attempt and
 * waits ten seconds between attempts. It converts the final SshException into a
 * DiagnosticsException with problem and recommendation codes. The password variant takes an
 * optional attempt count that defaults to ten; the key variant always uses ten.
 */
using System;
using System.Threading.Tasks;
using Daldario.Unix.Ssh;
using Daldario.Unix.Ssh.Common;
using Daldario.Unix.Ssh.Exceptions;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Renci.SshNet.Messages.Transport;

namespace Daldario.Viis.Hypervisors.Core.Ssh;

public class SshClientFactory : ISshClientFactory
{
    public ISshClient GetConnected(
        string serverAddress,
        Maybe<ServicePort> port,
        string userName,
        string password,
        bool useSudoAsPrivilegedExecutor,
        string originalAddress,
        bool checkKeyFingerprint,
        IComponentLogger logger,
        uint? retriesCount = null)
    {
        return GetConnected(
            useSudoAsPrivilegedExecutor,
            sshClient => sshClient.Connect(serverAddress, port.ResultOr<int?>(x => x.AsInt), userName, password, originalAddress, checkKeyFingerprint),
            retriesCount ?? ConnectionAttempts,
            logger);
    }

    public ISshClient GetConnectedWithPrivateKeyAuthentication(
        string serverAddress,
        Maybe<ServicePort> port,
        string userName,
        string privateKey,
        bool useSudoAsPrivilegedExecutor,
        string originalAddress,
        bool checkKeyFingerprint,
        IComponentLogger logger)
    {
        return GetConnected(
            useSudoAsPrivilegedExecutor,
            sshClient => sshClient.ConnectWithPrivateKeyAuthentication(serverAddress, port.ResultOr<int?>(x => x.AsInt), userName, privateKey, originalAddress, checkKeyFingerprint),
            ConnectionAttempts,
            logger);
    }

    private ISshClient GetConnected(
        bool useSudoAsPrivilegedExecutor,
        Action<ISshClient> connectAction,
        uint retriesCount,
        IComponentLogger logger)
    {
        var sshClient = new SshClient(useSudoAsPrivilegedExecutor, logger);
        // Attempts are numbered from 1. With the default of 10, a persistent non-authentication
        // failure costs 10 attempts and 9 waits, about 90 seconds of delay plus connection time.
        for (uint i = 1; i <= retriesCount; ++i)
        {
            try
            {
                connectAction(sshClient);
                break;
            }
            catch (SshException exception)
            {
                // Like the last attempt, an authentication error fails at once, without waiting.
                if (exception.IsAuthenticationError || i == retriesCount)
                {
                    throw SshExceptionToDiagnosticsException(exception);
                }

                // Blocks the calling thread for the whole wait.
                Task.Delay(WaitTimeBetweenConnections).Wait();
            }
        }

        return sshClient!;
    }

    /// <summary>
    /// Maps an SshException to diagnostics codes in this order: authentication failure, an SSH.NET
    /// key-exchange disconnect, a socket timeout, and otherwise a generic connection problem with
    /// no recommendation. Each result carries the SshException's inner exception, not the
    /// SshException itself.
    /// </summary>
    private static DiagnosticsException SshExceptionToDiagnosticsException(SshException sshException)
    {
        if (sshException.IsAuthenticationError)
        {
            return new DiagnosticsException(
                ProblemCodes.SshConnectionAuthentificationFailed,
                RecommendationCodes.CheckSshConnectionCredentials,
                sshException.InnerException);
        }

        if (sshException.InnerException is Renci.SshNet.Common.SshConnectionException connectionException
            && connectionException.DisconnectReason == DisconnectReason.KeyExchangeFailed)
        {
            // This branch and the timeout branch throw directly instead of returning. The caller
            // throws the result anyway, so callers receive the same DiagnosticsException either
            // way.
            throw new DiagnosticsException(ProblemCodes.CannotEstablishTrustRelationship, sshException.InnerException);
        }

        if (sshException.SocketErrorCode == System.Net.Sockets.SocketError.TimedOut)
        {
            throw new DiagnosticsException(
                ProblemCodes.HypervisorConnectionCouldNotBeEstablished,
                RecommendationCodes.CheckHypervisorStateAndNetworkConnectionWithDeploymentHost,
                sshException.InnerException);
        }

        return new DiagnosticsException(
            ProblemCodes.HypervisorConnectionCouldNotBeEstablished,
            RecommendationCodes.NoRecommendations,
            sshException.InnerException);
    }

    private const uint ConnectionAttempts = 10;
    private static readonly TimeSpan WaitTimeBetweenConnections = TimeSpan.FromSeconds(10);
}
