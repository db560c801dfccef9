/*
 * Runs shell commands and SCP uploads on a remote host through SSH.NET, using one SshClient and
 * one ScpClient opened with the same ConnectionInfo. Connect or
 * ConnectWithPrivateKeyAuthentication must come first. They replace any earlier pair of clients
 * and store the user name and, for password login, the password that SudoRunCommand later feeds to
 * sudo or su. Every command goes through RunCommandImpl, which logs a sanitized form, blocks until
 * the command ends and turns exceptions into a result whose stderr holds the error text. Upload
 * routes SCP progress events to a caller callback that can stop the transfer.
 */
using Common;
using CertificateHelper;
using Daldario.Unix.Ssh.Common;
using Daldario.Unix.Ssh.Exceptions;
using Daldario.VIIS.Logging;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Renci.SshNet;
using Renci.SshNet.Common;
using ISshClient = Daldario.Unix.Ssh.Common.ISshClient;
using SshException = Daldario.Unix.Ssh.Exceptions.SshException;

namespace Daldario.Unix.Ssh
{
    public class SshClient : ISshClient
    {
        private const string PasswordRequestGroupName = "sudoPasswordRequest";
        private const string ErrorMessageGroupName = "errorMessage";

        /// <summary>
        /// Splits sudo's or su's stderr into an optional leading password prompt (text up to the
        /// first colon containing "password" in any case, as su's "Password:") and the remaining
        /// error text; with no error text the group is empty, so a prompt alone yields no error.
        /// </summary>
        private static readonly Regex SudoCommandErrorPattern =
            new(@"^(?<" + PasswordRequestGroupName + @">[^:]*password[^:]*?:)?[\s]*(?<" + ErrorMessageGroupName +
                 @">[\S].+)?$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Applied as CommandTimeout to each command created in RunCommandImpl, so it bounds how
        /// long a single command may run.
        /// </summary>
        private static readonly TimeSpan MaxSshCommandExecutionTime = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Used whenever the caller passes a null port.
        /// </summary>
        private const int SshPort = 22;

        private readonly ISensitiveDataRemover _sensitiveDataRemover;
        /// <summary>
        /// For non-root users, selects sudo when true and su when false in SudoRunCommand.
        /// </summary>
        private readonly bool _useSudoAsPrivilegedExecutor;
        private readonly IComponentLogger _logger;

        /// <summary>
        /// Built anew by each Connect call and attached to both clients only when the fingerprint
        /// check is on. It is kept in a field so DisposeExistingClientConnection can detach the
        /// same delegate later.
        /// </summary>
        private EventHandler<HostKeyEventArgs> _hostKeyReceivedHandler;
        private Renci.SshNet.SshClient _sshClient;
        private ScpClient _scpClient;

        /// <summary>
        /// Set only after both clients connect. _sudoPassword is the login password for password
        /// login and null for key login, which makes SudoRunCommand refuse non-root users.
        /// </summary>
        private string _username;
        private string _sudoPassword;

        public SshClient(bool useSudoAsPrivilegedExecutor, IComponentLogger logger)
        {
            _useSudoAsPrivilegedExecutor = useSudoAsPrivilegedExecutor;
            _sensitiveDataRemover = new SensitiveDataRemover(null, null, null);
            _logger = logger.CreateChildLogger(GetType());
        }

        /// <summary>
        /// The handler is cleared last because DisposeExistingClientConnection detaches it by the
        /// field's current value.
        /// </summary>
        public void Dispose()
        {
            DisposeExistingClientConnection(_sshClient);
            DisposeExistingClientConnection(_scpClient);

            _hostKeyReceivedHandler = null;
        }

        public void Connect(
            string serverAddress,
            int? port,
            string userName,
            string password,
            string originalAddress,
            bool checkKeyFingerprint)
        {
            // Keyboard-interactive login answers only the first prompt of each round with the
            // password and leaves any other prompts unanswered. This method and plain password
            // authentication are both offered, so the server may accept either one.
            var keyboardInteractiveAuthenticationMethod = new KeyboardInteractiveAuthenticationMethod(userName);
            keyboardInteractiveAuthenticationMethod.AuthenticationPrompt += (_, eventArgs) =>
            {
                var firstEventPrompt = eventArgs.Prompts.FirstOrDefault();
                if (firstEventPrompt != null)
                {
                    firstEventPrompt.Response = password;
                }
            };

            // The login password is also passed on as the sudo password.
            Connect(
                serverAddress,
                originalAddress,
                port,
                userName,
                password,
                checkKeyFingerprint,
                keyboardInteractiveAuthenticationMethod,
                new PasswordAuthenticationMethod(userName, password)
            );
        }

        public void ConnectWithPrivateKeyAuthentication(
            string serverAddress,
            int? port,
            string userName,
            string privateKey,
            string originalAddress,
            bool checkKeyFingerprint)
        {
            PrivateKeyFile privateKeyFile;
            // The key text is ASCII-encoded into a stream that PrivateKeyFile reads during
            // construction, so the stream is disposed right after.
            using (var privateKeyStream = new MemoryStream(Encoding.ASCII.GetBytes(privateKey)))
            {
                privateKeyFile = new PrivateKeyFile(privateKeyStream);
            }

            // No sudo password is stored for key login, so SudoRunCommand works only when the user
            // name is root.
            Connect(
                serverAddress,
                originalAddress,
                port,
                userName,
                null,
                checkKeyFingerprint,
                new PrivateKeyAuthenticationMethod(userName, privateKeyFile)
            );
        }

        /// <summary>
        /// True only when both the command connection and the SCP connection are up. Both fields
        /// start null, so this needs a prior Connect.
        /// </summary>
        public bool IsConnected => _sshClient.IsConnected && _scpClient.IsConnected;

        /// <summary>
        /// Disconnects both clients without disposing them; a later Connect disposes and replaces
        /// them.
        /// </summary>
        public void Disconnect()
        {
            _logger.Info(@$"Disconnecting from {_sshClient.ConnectionInfo.Host}");

            _sshClient.Disconnect();
            _scpClient.Disconnect();
        }

        public SshCommandResult RunCommandInteractive(string command, Func<string, string> requestHandler)
        {
            // Passes false, so the command is sent without the output markers that the other
            // command methods add and later strip.
            return RunCommandImpl(command, requestHandler,false);
        }

        public SshCommandResult RunCommand(string command)
        {
            return RunCommandImpl(command, null);
        }

        public SshCommandResult SudoRunCommand(string command)
        {
            // Root needs no elevation, so the command runs as is with no password prompt.
            if (_username == "root")
            {
                return RunCommandImpl(command, null);
            }

            if (_sudoPassword == null)
            {
                throw new InvalidOperationException("You must be password authenticated to use sudo.");
            }

            // The command is wrapped in double quotes, so a command containing double quotes
            // changes how the remote shell splits it. With sudo, -k forces a password prompt every
            // time and -S reads the password from stdin; su, without a terminal, reads it from stdin
            // too. Both are fed from the stored password.
            var commandResult = _useSudoAsPrivilegedExecutor
                ? RunCommandImpl(@$"sudo -kS sh -c ""{command}""", _ => _sudoPassword)
                : RunCommandImpl(@$"su -c ""{command}""", _ => _sudoPassword);
            // Removes sudo's or su's password prompt from stderr so that a successful command is not
            // reported as an error by callers that treat any stderr as failure.
            var sudoErrorMatch = SudoCommandErrorPattern.Match(commandResult.ErrorStreamOutput);
            // Example: stderr "[sudo] password for user: " matches with the prompt in the first
            // group and an empty error group, so the result's stderr is empty. "Password: \nsh: x:
            // not found" keeps "sh: x: not found". When the match fails, for instance with two
            // error lines after the prompt, the raw stderr is kept.
            var filteredErrorStreamOutout = sudoErrorMatch.Success
                ? sudoErrorMatch.Groups[ErrorMessageGroupName].Value
                : commandResult.ErrorStreamOutput;

            // The result reports the caller's command rather than the sudo or su wrapper, and
            // stdout is unchanged.
            return new SshCommandResult(command, commandResult.StandardStreamOutput, filteredErrorStreamOutout);
        }

        public void Upload(Stream sourceDataStream, string destinationFilePath, Func<int, bool> progressHandler)
        {
            _logger.Info(
                $"Upload file to \"{destinationFilePath}\" with ScpClient: " +
                $"{_sshClient.ConnectionInfo.Host}:{_sshClient.ConnectionInfo.Port}");

            // The SCP upload runs under a temporary Uploading subscription that forwards
            // percentage changes to progressHandler.
            UploadUnderProgressSubscription(progressHandler, scpClient =>
                scpClient.Upload(sourceDataStream, destinationFilePath));
        }

        /// <summary>
        /// Shared by all command methods. With addSuffixAndPrefixToCommand set, SshUtils wraps the
        /// command. The marker returned through suffixPrefix must then be handed back to
        /// RemoveSuffixAndPrefixFromCommandOutput to recover the output. Any exception is caught,
        /// logged and returned as a result with empty stdout and the sanitized exception text as
        /// stderr, so callers see failure only through ErrorStreamOutput.
        /// </summary>
        private SshCommandResult RunCommandImpl(
            string command,
            Func<string, string> requestHandler,
            bool addSuffixAndPrefixToCommand = true)
        {
            // Sanitized once up front; this text, not the raw command, appears in the logs and in
            // the result's Command.
            var sanitizedCommandForLogging = _sensitiveDataRemover.FilterSshCommand(command);

            try
            {
                _logger.Info(
                    $"Executing command on {_sshClient.ConnectionInfo.Host}:{_sshClient.ConnectionInfo.Port}: " +
                    $"{sanitizedCommandForLogging}");

                string suffixPrefix = null;
                if (addSuffixAndPrefixToCommand)
                {
                    command = SshUtils.AddSuffixAndPrefixToCommandOutput(command, out suffixPrefix);
                }

                // The handler is asked once, with an empty string, as the command starts; its
                // answer goes in as the command's input, which is then closed, so it cannot react
                // to what the server actually prints. A command given a handler must read its
                // input before it ends.
                using var sshCommand = _sshClient.CreateCommand(command);
                sshCommand.CommandTimeout = MaxSshCommandExecutionTime;
                var execution = sshCommand.ExecuteAsync();
                if (requestHandler != null)
                {
                    using var input = sshCommand.CreateInputStream();
                    input.Write(Encoding.UTF8.GetBytes(requestHandler(string.Empty)));
                }
                // Blocks the calling thread on the task until the command ends, which makes the
                // method synchronous.
                execution.GetAwaiter().GetResult();

                // Result holds the command's stdout; sshCommand.Error supplies the stderr for the
                // returned result.
                var executionResult = sshCommand.Result;

                if (addSuffixAndPrefixToCommand)
                {
                    executionResult = SshUtils.RemoveSuffixAndPrefixFromCommandOutput(executionResult, suffixPrefix);
                }

                _logger.Info(
                    $"Command execution on {_sshClient.ConnectionInfo.Host}:{_sshClient.ConnectionInfo.Port} " +
                    $"finished with output: \"{executionResult}\"");

                return new SshCommandResult(sanitizedCommandForLogging, executionResult, sshCommand.Error);
            }
            catch (Exception exception)
            {
                // The exception text is passed through the same filter as commands before it is
                // logged and returned as stderr.
                var sanitizedErrorForLogging = _sensitiveDataRemover.FilterSshCommand(exception.ToString());
                _logger.Info(
                    $"Command execution on {_sshClient.ConnectionInfo.Host}:{_sshClient.ConnectionInfo.Port} " +
                    $"failed with error: {sanitizedErrorForLogging}");

                return new SshCommandResult(sanitizedCommandForLogging, string.Empty, sanitizedErrorForLogging);
            }
        }

        /// <summary>
        /// The old clients are disposed and the fields cleared before connecting, so a failed
        /// attempt does not leave disposed clients in the fields. The disposal still uses the
        /// previous handler to detach it, so the new handler must be assigned afterwards but before
        /// CreateConnectedClient attaches it. The user name and sudo password are stored only once
        /// both connections succeed.
        /// </summary>
        private void Connect(
            string serverAddress,
            string originalAddress,
            int? port,
            string userName,
            string sudoPassword,
            bool checkKeyFingerprint,
            params AuthenticationMethod[] authenticationMethods)
        {
            DisposeExistingClientConnection(_sshClient);
            DisposeExistingClientConnection(_scpClient);
            SwapClientsOn(null, null);

            _logger.Info($"Connecting to {serverAddress}:{port ?? SshPort} as {userName}");

            var connectionInfo = new ConnectionInfo(serverAddress, port ?? SshPort, userName, authenticationMethods);

            _hostKeyReceivedHandler = (sender, e) =>
            {
                HttpClientHandlerFactory.ValidateSshKeyCallback(sender, e, originalAddress);
            };
            // Two separate connections are opened with the same ConnectionInfo: one runs commands
            // and the other carries SCP uploads.
            var sshClient = CreateConnectedClient<Renci.SshNet.SshClient>(connectionInfo, checkKeyFingerprint);
            var scpClient = CreateConnectedClient<ScpClient>(connectionInfo, checkKeyFingerprint);

            SwapClientsOn(sshClient, scpClient);

            _username = userName;
            _sudoPassword = sudoPassword;
        }

        private void UploadUnderProgressSubscription(
            Func<int, bool> progressHandlerToAttach,
            Action<ScpClient> performUploadingWithSubscribedClient)
        {
            // Starts at 0, so a 0% step is never reported and the handler's first call comes at 1%
            // or more.
            var currentProgress = 0;

            EventHandler<ScpUploadEventArgs> uploadProgressHandler = (_, args) =>
            {
                // Example: 512 of 2048 bytes gives 25; later events that still round to 25 return
                // early, so the handler sees each percentage once.
                var newProgress = CalculateUploadingProgress(args.Uploaded, args.Size);
                if (currentProgress == newProgress)
                {
                    return;
                }

                currentProgress = newProgress;
                // A false return from the handler stops the upload: Upload throws.
                if (!progressHandlerToAttach(currentProgress))
                {
                    throw new OperationCanceledException("The upload is stopped by its progress handler");
                }
            };

            // The handler is attached to the current _scpClient for the length of the upload and
            // detached when the using scope ends, even if Upload throws.
            using var uploadingProgressSubscription = Subscription.Create(
                subscribe: () => _scpClient.Uploading += uploadProgressHandler,
                unsubscribe: () => _scpClient.Uploading -= uploadProgressHandler);

            performUploadingWithSubscribedClient(_scpClient);
        }

        /// <summary>
        /// Replaces both fields together; Connect calls it with nulls before connecting and with
        /// the new pair after.
        /// </summary>
        private void SwapClientsOn(Renci.SshNet.SshClient newSshClient, ScpClient newScpClient)
        {
            _sshClient = newSshClient;
            _scpClient = newScpClient;
        }

        private static int CalculateUploadingProgress(long uploadedBytesCount, long totalBytesCount)
        {
            // Multiplying before dividing keeps precision in long arithmetic. 512 of 2048 bytes
            // gives 51200/2048 = 25, whereas dividing first would give 0. 2047 of 2048 truncates
            // to 99, so 100 appears only at the last byte.
            return (int)(100 * uploadedBytesCount / totalBytesCount);
        }

        private TClient CreateConnectedClient<TClient>(ConnectionInfo connectionInfo, bool checkKeyFingerprint)
            where TClient : BaseClient
        {
            // Both SSH.NET client types are built through their constructor that takes a
            // ConnectionInfo.
            var client = (TClient)Activator.CreateInstance(typeof(TClient), connectionInfo);

            if (checkKeyFingerprint)
            {
                // Attached before Connect so that the host key is checked during the handshake.
                client.HostKeyReceived += _hostKeyReceivedHandler;
            }

            // Maps SSH.NET failures to SshException. A key-exchange failure becomes a
            // non-authentication error, an authentication failure sets IsAuthenticationError, and
            // a socket error carries its ErrorCode cast to SshErrorCode together with its
            // SocketError. Other exceptions propagate unchanged.
            try
            {
                client.Connect();
            }
            catch (SshConnectionException exception)
                when (exception.DisconnectReason == Renci.SshNet.Messages.Transport.DisconnectReason.KeyExchangeFailed)
            {
                throw new SshException(false, exception);
            }
            catch (SshAuthenticationException exception)
            {
                throw new SshException(true, exception);
            }
            catch (SocketException exception)
            {
                throw new SshException(
                    (SshErrorCode)exception.ErrorCode,
                    exception.SocketErrorCode,
                    exception.Message,
                    exception);
            }

            return client;
        }

        private void DisposeExistingClientConnection(BaseClient client)
        {
            if (client == null)
            {
                return;
            }

            // Uses the current handler field, so it must run before Connect replaces that field.
            // Removing a delegate that was never attached has no effect, which covers clients
            // created with the fingerprint check off.
            client.HostKeyReceived -= _hostKeyReceivedHandler;

            if (client.IsConnected)
            {
                client.Disconnect();
            }

            client.Dispose();
        }
    }
}
