using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

/// <summary>
/// Points the SVM's network agent at the management server's address and ports.
/// </summary>
public class NagentCommand : KlconfigCommand
{
    public NagentCommand(string address, string sslPort, string port, IComponentLogger logger)
        : base($"nagent {address} {sslPort} {port}", logger)
    {
    }
}
