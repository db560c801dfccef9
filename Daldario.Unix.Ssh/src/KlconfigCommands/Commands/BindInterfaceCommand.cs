using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

/// <summary>
/// Binds the interface name to the adapter with the hardware address.
/// </summary>
public class BindInterfaceCommand : KlconfigCommand
{
    public BindInterfaceCommand(string interfaceName, string macAddress, IComponentLogger logger)
        : base($"bind_interface {interfaceName} {macAddress}", logger)
    {
    }
}
