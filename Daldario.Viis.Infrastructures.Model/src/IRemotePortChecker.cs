/*
 * Contract for checking whether a host and port accept a TCP connection.
 */
namespace Daldario.Viis.Infrastructures.Model
{
    public interface IRemotePortChecker
    {
        bool IsPortOpened(ExplicitServiceAddress address);
    }
}
