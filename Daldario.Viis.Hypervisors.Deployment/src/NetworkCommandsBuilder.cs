/*
 * Turns the SVM network adapter list into SSH commands that configure its interfaces. Each adapter
 * is named eth0, eth1 and so on by its position in the list. Both methods derive the names the
 * same way, so address commands and MAC-binding commands refer to the same interface. Binding
 * commands are appended after the addressing commands only when the settings require them.
 */
using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Unix.Ssh.KlconfigCommands.Commands;

using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Deployment.Settings;

using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Deployment;

/// <summary>
/// Инструмент, помогающий построить команды для конфигурирования сетевого сервиса СВМ
/// </summary>
public class NetworkCommandsBuilder
{
    public static IEnumerable<ISshCommand> BuildNetworkCommands(NetworkListSettings networkListSettings, IComponentLogger logger)
    {
        // Names are assigned before reordering, so the sort moves commands but never renames an
        // adapter. For example, adapters [dynamic, static primary, static] stay eth0, eth1 and
        // eth2, and only eth1 matches the sort key. Dynamic adapters get a DHCP command carrying
        // the primary flag, static adapters get address, mask, broadcast and gateway from
        // StaticIpAddressSettings, and any other type throws NotSupportedException.
        IEnumerable<ISshCommand> networkCommands =
            networkListSettings.NetworkSettingsCollection
                               .ToDictionaryEx(
                                    (networkSettings, _) => networkSettings,
                                    (networkSettings, networkIndex) => $"eth{networkIndex}")
                               .OrderByPairs(
                                    (networkSettings, _) =>
                                        networkSettings.AddressingType == NetworkAddressingType.Static &&
                                        networkSettings.IsPrimaryNetwork)
                               .SelectFromPairs<NetworkAdapterSettings, string, ISshCommand>(
                                    (networkSettings, svmNetworkInterfaceName) => networkSettings.AddressingType switch
                                    {
                                        NetworkAddressingType.Dynamic => new DhcpCommand(
                                            svmNetworkInterfaceName,
                                            networkSettings.IsPrimaryNetwork,
                                            logger),
                                        NetworkAddressingType.Static => new NetworkCommand(
                                            svmNetworkInterfaceName,
                                            networkSettings.StaticIpAddressSettings.Value.Address,
                                            networkSettings.StaticIpAddressSettings.Value.Mask,
                                            networkSettings.StaticIpAddressSettings.Value.Broadcast,
                                            networkSettings.StaticIpAddressSettings.Value.Gateway,
                                            logger),
                                        _ => throw new NotSupportedException($"Network addressing type {networkSettings.AddressingType} is not supported")
                                    });

        // Binding commands follow all addressing commands and are never interleaved with them.
        if (networkListSettings.BindingInterfacesIsRequired)
        {
            networkCommands = networkCommands.Concat(BuildBindInterfaceCommands(networkListSettings, logger));
        }

        return networkCommands;
    }

    public static IEnumerable<ISshCommand> BuildBindInterfaceCommands(
        NetworkListSettings networkListSettings, IComponentLogger logger)
    {
        // Rebuilds the position-based names instead of receiving them, so they match
        // BuildNetworkCommands as long as the collection order is unchanged.
        var interfaceNameByNetworkSettings = networkListSettings.NetworkSettingsCollection.ToDictionaryEx(
            (networkSettings, _) => networkSettings,
            (networkSettings, networkIndex) => $"eth{networkIndex}");

        var networksCommands = new List<ISshCommand>();

        interfaceNameByNetworkSettings
            .Where(x => x.Key.AddressingType == NetworkAddressingType.Static)
            .ForEachPair((networkSettings, svmNetworkInterfaceName) =>
            {
                // An empty or missing MAC is logged and the adapter is skipped rather than
                // failing, so the result can hold fewer commands than there are static adapters.
                if (string.IsNullOrEmpty(networkSettings.MacAddress))
                {
                    logger.Error($"Skipped binding interface command for network {networkSettings.AttachedNetwork.Name} and interface {svmNetworkInterfaceName}");
                    return;
                }
                networksCommands.Add(new BindInterfaceCommand(
                    svmNetworkInterfaceName,
                    networkSettings.MacAddress,
                    logger));
            });

        return networksCommands;
    }
}
