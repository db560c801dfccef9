/*
 * Sends three klconfig commands to the SSH test host over a SshClientTests connection. It then
 * reads the host's klconfig.log and expects one line per command, in call order. Finally it
 * expects a DNS command with an empty server list to throw SshCommandException.
 */
using Daldario.Unix.Ssh.Exceptions;
using Daldario.Unix.Ssh.Extensions;
using Daldario.Unix.Ssh.KlconfigCommands.Commands;
using Daldario.VIIS.Logging;
using Xunit;

namespace IntegrationServer.Tests.Ssh;

public class KlconfigCommandTests
{
    [Fact]
    public void CommandsReachKlconfigAndOneWithoutItsOkThrows()
    {
        var logger = ComponentLogger.CreateEmptyLogger();
        using var client = SshClientTests.Connect();
        // Removing the log first leaves only this run's lines, and -f keeps the command from
        // failing when there is no log yet.
        client.RunCommand("rm -f klconfig.log");

        new NetworkCommand("eth0", "192.0.2.10", "255.255.255.0", "192.0.2.255", "192.0.2.1", logger).Process(client);
        new DnsCommand(new[] { "192.0.2.2", "192.0.2.3" }, logger).Process(client);
        new PasswdCommand(SvmAccountType.Root, "N3w-secret", logger).Process(client);

        // The expected passwd line names only the account, root, and not the password.
        // RemoveEmptyEntries drops the empty entry after the final newline.
        Assert.Equal(new[]
            {
                "klconfig network eth0 192.0.2.10 mask 255.255.255.0 broadcast 192.0.2.255 gateway 192.0.2.1",
                "klconfig dns 192.0.2.2 192.0.2.3",
                "klconfig passwd root"
            },
            client.GetCommandResultOrThrow("cat klconfig.log").Split('\n', StringSplitOptions.RemoveEmptyEntries));
        Assert.Throws<SshCommandException>(() => new DnsCommand(Array.Empty<string>(), logger).Process(client));
    }
}
