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
        Url = new UriBuilder(port == 80 ? "http" : "https", host, port).Uri.ToString();
        _client = new XmlRpcClient(new Uri(Url), () => RemoteCertificateValidationCallback);
    }

    /// <summary>
    /// The host's address, e.g. "https://host:443/"; HTTP transfers (VM import) go there too.
    /// </summary>
    public string Url { get; }

    public RemoteCertificateValidationCallback? RemoteCertificateValidationCallback { get; set; }

    /// <summary>
    /// The session reference that the host gave at login.
    /// </summary>
    public string opaque_ref { get; private set; } = string.Empty;

    /// <summary>
    /// The host this session is connected to.
    /// </summary>
    public string this_host => (string)Call("session.get_this_host", opaque_ref)!;

    /// <summary>
    /// The session's own uuid.
    /// </summary>
    public string uuid => (string)Call("session.get_uuid", opaque_ref)!;

    /// <summary>
    /// True for a login of one pool member into another.
    /// </summary>
    public bool pool => Call("session.get_pool", opaque_ref) is true;

    public void login_with_password(string username, string password, API_Version version)
    {
        opaque_ref = (string)_client.Call("session.login_with_password", username, password, "1.3")!;
    }

    public void logout()
    {
        _client.Call("session.logout", opaque_ref);
        opaque_ref = string.Empty;
    }

    /// <summary>
    /// The asynchronous form of a call ("Async." before its name): the host answers at once with
    /// the task that runs it.
    /// </summary>
    internal XenRef<Task> CallAsync(string method, params object?[] parameters) =>
        XenRef<Task>.Create((string)Call("Async." + method, parameters)!);

    internal object? Call(string method, params object?[] parameters) =>
        _client.Call(method, new object?[] { opaque_ref }.Concat(parameters).ToArray());
}
