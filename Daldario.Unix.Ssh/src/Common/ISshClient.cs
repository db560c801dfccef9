using System;
using System.IO;

namespace Daldario.Unix.Ssh.Common;

/// <summary>
/// Presents a well-known subset of SSH protocol - capable of connecting to SSH server,
/// executing commands and issuing SUDO commands using a single set of login credentials.
/// </summary>
public interface ISshClient : IDisposable
{
    /// <summary>
    /// Connect using SSH protocol to target host. Use this method to be able to Run/SudoRun commands on host.
    /// </summary>
    /// <param name="serverAddress">Target host address</param>
    /// <param name="port">The TCP port of the SSH-server</param>
    /// <param name="userName">The user name</param>
    /// <param name="password">The password</param>
    /// <param name="originalAddress">The original iLO address. We cannot differentiate nodes via fingerprint (which is undefined).
    /// We will comparing asked and pre-provisioned iLO addresses instead.</param>
    /// <param name="checkKeyFingerprint">If <see langword="true"/> check that HostKeyReceived address equals originalAddress</param>
    void Connect(string serverAddress, int? port, string userName, string password, string originalAddress, bool checkKeyFingerprint);

    /// <summary>
    /// Connect using SSH protocol to target host. Use this method to be able to Run/SudoRun commands on host.
    /// </summary>
    /// <param name="serverAddress">Target host address</param>
    /// <param name="port">The TCP port of the SSH-server</param>
    /// <param name="userName">The user name</param>
    /// <param name="privateKey">RSA private key pair.</param>
    /// <param name="originalAddress">The original iLO address. We cannot differentiate nodes via fingerprint (which is undefined).
    /// We will comparing asked and pre-provisioned iLO addresses instead.</param>
    /// <param name="checkKeyFingerprint">If <see langword="true"/> check that HostKeyReceived address equals originalAddress</param>
    void ConnectWithPrivateKeyAuthentication(string serverAddress, int? port, string userName, string privateKey, string originalAddress, bool checkKeyFingerprint);

    /// <summary>
    /// Throws if no connection has been made yet.
    /// </summary>
    bool IsConnected { get; }

    void Disconnect();

    /// <summary>
    /// Run a command via SSH protocol. Use this method to be able to Run a command on host
    /// for which password is needed.
    /// </summary>
    /// <param name="command">Command to execute</param>
    /// <param name="requestHandler">The callback function which will be used to provide
    /// answer to the server question.</param>
    SshCommandResult RunCommandInteractive(string command, Func<string, string> requestHandler);

    /// <summary>
    /// Run a command via SSH protocol.
    /// </summary>
    /// <param name="command">Command to execute</param>
    SshCommandResult RunCommand(string command);

    /// <summary>
    /// Call stdin for sudo
    /// </summary>
    /// <param name="command">Command to execute</param>
    SshCommandResult SudoRunCommand(string command);

    /// <summary>
    /// Upload file via SCP.
    /// </summary>
    /// <param name="sourceDataStream">The input stream containing contents of the file to upload.</param>
    /// <param name="destinationFilePath">The path to the destination file.</param>
    /// <param name="progressHandler">The callback function which will be called on a progress change.</param>
    void Upload(Stream sourceDataStream, string destinationFilePath, Func<int, bool> progressHandler);
}
