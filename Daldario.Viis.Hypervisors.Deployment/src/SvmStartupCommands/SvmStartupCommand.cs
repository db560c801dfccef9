/*
 * Wraps one finished startup command string produced by SvmStartupCommandStringBuilder.
 */
namespace Daldario.Viis.Hypervisors.Deployment.SvmStartupCommands;

public class SvmStartupCommand
{
    public SvmStartupCommand(string startupCommand)
    {
        AsString = startupCommand;
    }
    public string AsString { get; }
}
