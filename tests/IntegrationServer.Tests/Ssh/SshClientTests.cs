/*
 * Connects to the SSH test host named by the VIIS_TEST_SSH_* variables and checks three things.
 * Commands run as the user and through sudo, an upload arrives whole with progress reports or
 * stops when its handler refuses, and a wrong password surfaces as an authentication error.
 * KlconfigCommandTests also connects through Connect.
 */
using System.Security.Cryptography;
using Daldario.Unix.Ssh;
using Daldario.Unix.Ssh.Exceptions;
using Daldario.Unix.Ssh.Extensions;
using Daldario.VIIS.Logging;
using Xunit;

namespace IntegrationServer.Tests.Ssh;

/// <summary>
/// Against the SSH test host that .ci/ssh-host.sh starts (VIIS_TEST_SSH_*). The host key is not
/// checked (checkKeyFingerprint false).
/// </summary>
public class SshClientTests
{
    /// <summary>
    /// Env("PORT") reads VIIS_TEST_SSH_PORT, and an unset variable fails the test with a hint
    /// rather than returning null.
    /// </summary>
    internal static string Env(string name) => Environment.GetEnvironmentVariable("VIIS_TEST_SSH_" + name)
        ?? throw new InvalidOperationException($"VIIS_TEST_SSH_{name} is not set: start the host with .ci/ssh-host.sh start");

    /// <summary>
    /// A null password falls back to VIIS_TEST_SSH_PASSWORD; only the wrong-password test passes
    /// its own.
    /// </summary>
    internal static SshClient Connect(string password = null)
    {
        var client = new SshClient(true, ComponentLogger.CreateEmptyLogger());
        try
        {
            client.Connect(Env("HOST"), int.Parse(Env("PORT")), Env("USER"), password ?? Env("PASSWORD"), Env("HOST"), false);
            return client;
        }
        catch
        {
            // The caller never receives a client whose Connect threw, so it is disposed here. The
            // bare throw keeps the original SshException that
            // AWrongPasswordFailsAsAnAuthenticationError inspects.
            client.Dispose();
            throw;
        }
    }

    [Fact]
    public void RunsCommandsAsTheUserAndWithSudo()
    {
        using var client = Connect();

        Assert.Equal(Env("USER"), client.GetCommandResultOrThrow("whoami").Trim());
        Assert.Equal("root", client.GetCommandResultOrThrow("whoami", executeThroughSudo: true).Trim());
        Assert.Throws<SshCommandException>(() => client.GetCommandResultOrThrow("ls /no/such/file"));
    }

    [Fact]
    public void UploadsAFileWholeAndStopsWhenTheProgressHandlerSaysSo()
    {
        using var client = Connect();
        var data = RandomNumberGenerator.GetBytes(300_000);
        var progress = new List<int>();

        client.Upload(new MemoryStream(data), "upload.bin", percent => { progress.Add(percent); return true; });

        // sha256sum prints the lowercase hex digest before a space, so its first field can be
        // compared with Convert.ToHexStringLower.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(data)), client.GetCommandResultOrThrow("sha256sum upload.bin").Split(' ')[0]);
        Assert.Equal(100, progress.Last());
        // The handler returns false once percent reaches 50, which must end the upload with
        // OperationCanceledException.
        Assert.Throws<OperationCanceledException>(() => client.Upload(new MemoryStream(data), "stopped.bin", percent => percent < 50));
    }

    [Fact]
    public void AWrongPasswordFailsAsAnAuthenticationError()
    {
        var error = Assert.Throws<SshException>(() => Connect("wrong password"));

        Assert.True(error.IsAuthenticationError);
    }
}
