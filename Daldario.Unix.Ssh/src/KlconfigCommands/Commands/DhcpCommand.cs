using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

/// <summary>
/// The interface takes its address by DHCP; the primary one also its default route and DNS.
/// </summary>
public class DhcpCommand : KlconfigCommand
{
    public DhcpCommand(string interfaceName, bool isPrimary, IComponentLogger logger)
        : base($"dhcp {interfaceName}{(isPrimary ? " primary" : string.Empty)}", logger)
    {
    }
}
