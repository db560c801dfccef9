using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

/// <summary>
/// A static address on the interface; mask, broadcast and gateway are named when given.
/// </summary>
public class NetworkCommand : KlconfigCommand
{
    public NetworkCommand(string interfaceName, string address, string mask, string broadcast, string gateway, IComponentLogger logger)
        : base($"network {interfaceName} {address}" +
               (mask == null ? string.Empty : $" mask {mask}") +
               (broadcast == null ? string.Empty : $" broadcast {broadcast}") +
               (gateway == null ? string.Empty : $" gateway {gateway}"), logger)
    {
    }
}
