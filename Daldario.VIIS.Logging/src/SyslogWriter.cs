using System.Net.Sockets;
using System.Text;

namespace Daldario.VIIS.Logging;

/// <summary>
/// Writes one message to the local syslog daemon through /dev/log. Where there is none, the
/// message is dropped: a failure to reach syslog never stops the caller.
/// </summary>
public static class SyslogWriter
{
    private const string SyslogSocketPath = "/dev/log";

    private const int DaemonFacility = 3;

    public enum Level
    {
        Fatal = 2
    }

    public static void Write(Level level, string identity, string message)
    {
        try
        {
            using var socket = new Socket(AddressFamily.Unix, SocketType.Dgram, ProtocolType.Unspecified);
            socket.Connect(new UnixDomainSocketEndPoint(SyslogSocketPath));
            socket.Send(Encoding.UTF8.GetBytes($"<{DaemonFacility * 8 + (int)level}>{identity}: {message}"));
        }
        catch (SocketException)
        {
        }
    }
}
