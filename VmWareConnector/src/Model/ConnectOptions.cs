namespace VmWareConnector.Model;

/// <summary>
/// Where and as whom to connect: the vCenter's host name or IP, its HTTPS port (443 when null) and
/// the login.
/// </summary>
public class ConnectOptions
{
    public string Address { get; set; } = string.Empty;

    public ushort? Port { get; set; }

    public string Username { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;
}
