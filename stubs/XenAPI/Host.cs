// Stand-in for the XenAPI client library (not served by any registry): host calls the project makes.
namespace XenAPI;

public class Host
{
    public static Dictionary<string, string> get_software_version(Session session, string host) =>
        ((Dictionary<string, object?>)session.Call("host.get_software_version", host)!)
        .ToDictionary(x => x.Key, x => x.Value?.ToString() ?? string.Empty);
}
