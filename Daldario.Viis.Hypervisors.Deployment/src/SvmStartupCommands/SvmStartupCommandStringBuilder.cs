/*
 * Joins SSH commands into one startup command string and gives each command a fresh numbered
 * prefix. For two commands A and B, the result is KL_CMD1="A" KL_CMD2="B" followed by a trailing
 * space.
 */
using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Viis.Hypervisors.Common.Extensions;
using System.Text;

namespace Daldario.Viis.Hypervisors.Deployment.SvmStartupCommands;

public static class SvmStartupCommandStringBuilder
{
    public static SvmStartupCommand Build(IEnumerable<ISshCommand> klconfigShellCommands)
    {
        var commandStringBuilder = new StringBuilder();
        var startupCommandPrefixesGenerator = new SvmStartupCommandPrefixesGenerator();

        klconfigShellCommands.ForEach(klconfigCommand =>
        {
            commandStringBuilder.Append($"{startupCommandPrefixesGenerator.GenerateNextCommandPrefix()}=\"{klconfigCommand.ShellCommand}\" ");
        });

        return new(commandStringBuilder.ToString());
    }
}
