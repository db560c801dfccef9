/*
 * Wraps an SSH.NET client that has already been connected and authenticated, runs commands on it
 * and can fetch a server's host key without logging in. CreateAuthenticated offers
 * keyboard-interactive and password authentication with the same credentials, checks the host key
 * through HttpClientHandlerFactory, and hands the connected client to a wrapper that owns it.
 * RunCommand logs a filtered form of the command, wraps the real command with SshUtils markers and
 * strips them from standard output. Disposing the wrapper disposes the client.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CertificateHelper;
using Common;
using Daldario.VIIS.Logging;
using Daldario.Viis.Infrastructures.Model;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Daldario.VIIS.Ssh;

public sealed class PseudoTtyRequiredException : Exception
{
    public PseudoTtyRequiredException(Exception innerException = null) : base("Using sudo without a tty is prohibited by the remote machine configuration", innerException)
    {
    }
}

public class SshClientEx : IDisposable
{
    private readonly SshClient _sshClient;
    private readonly ISensitiveDataRemover _sensitiveDataRemover;
    private readonly IComponentLogger _logger;

    /// <summary>
    /// Takes ownership of a connected client. Logging goes to a child of the caller's logger.
    /// </summary>
    private SshClientEx(SshClient sshClient, IComponentLogger parentLogger)
    {
        _sshClient = sshClient;
        _sensitiveDataRemover = new SensitiveDataRemover(null, null, null);
        _logger = parentLogger.CreateChildLogger(GetType());
    }

    ~SshClientEx()
    {
        Dispose(false);
    }

    /// <summary>
    /// On any failure the partly built client is detached and disposed, and the exception is
    /// rethrown. On success, only the returned wrapper holds the client.
    /// </summary>
    public static SshClientEx CreateAuthenticated(string host, int port, string username, string password, IComponentLogger logger)
    {
        SshClient sshClient = null;
        void OnHostKeyReceived(object sender, HostKeyEventArgs e)
        {
            HttpClientHandlerFactory.ValidateSshKeyCallback(sender, e, host);
        }
        try
        {
            var keyboardInteractive = new KeyboardInteractiveAuthenticationMethod(username);
            // Only the first prompt gets the password. Any further prompts in the same request are
            // left unanswered.
            keyboardInteractive.AuthenticationPrompt += (_, eventArgs) =>
            {
                var prompt = eventArgs.Prompts.FirstOrDefault();
                if (prompt is not null)
                {
                    prompt.Response = password;
                }
            };
            var passwordMethod = new PasswordAuthenticationMethod(username, password);
            var connectionInfo = new ConnectionInfo(host, port, username, keyboardInteractive, passwordMethod);
            // The outer catch can only dispose sshClient, which is still null if this constructor
            // throws. So the authentication methods are released here instead.
            try
            {
                sshClient = new SshClient(connectionInfo);
            }
            catch
            {
                keyboardInteractive.Dispose();
                passwordMethod.Dispose();
                throw;
            }
            // This must be attached before Connect, because the host key arrives during the
            // handshake. The callback decides trust for this host.
            sshClient.HostKeyReceived += OnHostKeyReceived;
            
            sshClient.Connect();
            return new SshClientEx(sshClient, logger);
        }
        catch
        {
            if (sshClient != null)
            {
                sshClient.HostKeyReceived -= OnHostKeyReceived;
                sshClient.Dispose();    
            }
            throw;
        }
    }

    /// <summary>
    /// Connects with a placeholder user and an empty password only to capture the host key. The
    /// handler records the key and refuses to trust it, so the handshake aborts with
    /// KeyExchangeFailed. That error is swallowed only if the key was already captured. Without a
    /// port in the address, the library's default port is used.
    /// </summary>
    private static SshKeyInfo GetHostKeyInfoInternal(ServiceAddress address)
    {
        var connectionInfo = address.Port is not null
                ? new PasswordConnectionInfo(address.Host.AsString, address.Port.Value.AsInt, "fake", string.Empty)
                : new PasswordConnectionInfo(address.Host.AsString, "fake", string.Empty);
        SshClient client;
        try
        {
            client = new SshClient(connectionInfo);
        }
        catch
        {
            // After construction succeeds, the using block owns the client instead.
            connectionInfo.Dispose();
            throw;
        }
        using (client)
        {
            var task = new TaskCompletionSource<SshKeyInfo>();

            void OnHostKeyReceived(object sender, HostKeyEventArgs e)
            {
                task.SetResult(new SshKeyInfo { HostKey = e.HostKey, HostKeyName = e.HostKeyName, Address = address.AsString });
                // Refusing trust stops the connection before authentication, so the placeholder
                // credentials are never used.
                e.CanTrust = false;
            }
            
            client.HostKeyReceived += OnHostKeyReceived;

            try
            {
                // Other connection errors, or a key-exchange failure before any key arrived,
                // propagate to the caller.
                client.Connect();
            }
            catch (SshConnectionException exception) when (exception.DisconnectReason == Renci.SshNet.Messages.Transport.DisconnectReason.KeyExchangeFailed && task.Task.IsCompleted)
            {
                // The key exchange fails because the key is not trusted, but the key itself has already been received
            }

            client.HostKeyReceived -= OnHostKeyReceived;

            return task.Task.Result;
        }
    }
        
    /// <summary>
    /// This can be replaced from inside the assembly. By default it performs the live lookup above.
    /// </summary>
    internal static Func<ServiceAddress, SshKeyInfo> GetHostKeyInfo { get; set; } = host => GetHostKeyInfoInternal(host);
        
    /// <summary>
    /// Only the filtered command text is logged and stored in the result, so later error messages
    /// don't repeat it unfiltered. Markers tied to id let the wrapper cut extra text out of stdout.
    /// Stderr is returned unchanged.
    /// </summary>
    public SshCommandResult RunCommand(string commandText)
    {
        var commandStringForFilter = _sensitiveDataRemover.FilterSshCommand(commandText);
        _logger.Info($"Executing command on {_sshClient.ConnectionInfo.Host}:{_sshClient.ConnectionInfo.Port}: {commandStringForFilter}");
            
        commandText = SshUtils.AddSuffixAndPrefixToCommandOutput(commandText, out var id);

        using var sshCommand = _sshClient.RunCommand(commandText);
        return new SshCommandResult(
            commandStringForFilter,
            SshUtils.RemoveSuffixAndPrefixFromCommandOutput(sshCommand.Result, id),
            sshCommand.Error);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The underlying client is disposed only on an explicit Dispose. The finalizer path passes
    /// false and touches nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _sshClient?.Dispose();
        }
    }
}
