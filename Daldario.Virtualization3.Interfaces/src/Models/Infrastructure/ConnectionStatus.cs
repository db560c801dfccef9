/*
 * Connected has value 0, so a default or unset ConnectionStatus reads as Connected, not
 * Disconnected.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Infrastructure;

public enum ConnectionStatus
{
    Connected,
    Connecting,
    Disconnected
}
