using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

/// <summary>
/// Drops the network settings of every interface.
/// </summary>
public class ResetNetworkCommand : KlconfigCommand
{
    public ResetNetworkCommand(IComponentLogger logger) : base("reset_network", logger)
    {
    }
}
