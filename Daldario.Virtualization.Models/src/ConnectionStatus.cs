/*
 * Connection state; Disconnected, the first member, is the default value.
 */
namespace Daldario.Virtualization.Models
{
    public enum ConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
    }
}
