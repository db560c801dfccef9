// Stand-in for the XenAPI client library (not served by any registry): a session with a XenServer host,
// with the members the project calls. Written from the project's callers.
using System.Net.Security;

namespace XenAPI;

public enum API_Version
{
    API_1_3
}

public class Session
{
    private readonly XmlRpcClient _client;

    /// <summary>
    /// Port 80 is plain HTTP; any other port is HTTPS.
    /// </summary>
    public Session(string host, int port)
    {
        _client = new XmlRpcClient(new UriBuilder(port == 80 ? "http" : "https", host, port).Uri,
            () => RemoteCertificateValidationCallback);
    }

    public RemoteCertificateValidationCallback? RemoteCertificateValidationCallback { get; set; }

    /// <summary>
    /// The session reference that the host gave at login.
    /// </summary>
    public string opaque_ref { get; private set; } = string.Empty;

    /// <summary>
    /// The host this session is connected to.
    /// </summary>
    public string this_host => (string)Call("session.get_this_host", opaque_ref)!;

    public void login_with_password(string username, string password, API_Version version)
    {
        opaque_ref = (string)_client.Call("session.login_with_password", username, password, "1.3")!;
    }

    internal object? Call(string method, params object?[] parameters) =>
        _client.Call(method, new object?[] { opaque_ref }.Concat(parameters).ToArray());
}
