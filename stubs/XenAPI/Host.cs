// Stand-in for the XenAPI client library (not served by any registry): host calls the project makes.
namespace XenAPI;

/// <summary>
/// Builds host and host-metrics objects from the XML-RPC structs a session returns. A field missing
/// from a struct becomes empty, false or zero here. Only these few fields are read, while the real
/// library's Host carries many more, such as name_label.
/// </summary>
public class Host : XenObject<Host>
{
    internal Host(object? value)
    {
        var record = new Record(value);
        uuid = record.String("uuid");
        address = record.String("address");
        enabled = record.Bool("enabled");
        other_config = record.Map("other_config");
        cpu_configuration = record.Map("cpu_configuration");
        cpu_info = record.Map("cpu_info");
        PBDs = record.Refs<PBD>("PBDs");
        resident_VMs = record.Refs<VM>("resident_VMs");
        metrics = record.Ref<Host_metrics>("metrics");
    }

    public string uuid { get; }
    public string address { get; }
    public bool enabled { get; }
    public Dictionary<string, string> other_config { get; }
    public Dictionary<string, string> cpu_configuration { get; }
    public Dictionary<string, string> cpu_info { get; }
    public List<XenRef<PBD>> PBDs { get; }
    public List<XenRef<VM>> resident_VMs { get; }
    public XenRef<Host_metrics> metrics { get; }

    public static Dictionary<string, string> get_software_version(Session session, string host) =>
        ((Dictionary<string, object?>)session.Call("host.get_software_version", host)!)
        .ToDictionary(x => x.Key, x => x.Value?.ToString() ?? string.Empty);

    public static List<XenRef<Host>> get_all(Session session) => Record.ToRefs<Host>(session.Call("host.get_all"));

    public static Dictionary<XenRef<Host>, Host> get_all_records(Session session) =>
        ((Dictionary<string, object?>)session.Call("host.get_all_records")!)
        .ToDictionary(pair => XenRef<Host>.Create(pair.Key), pair => new Host(pair.Value));

    public static Host get_record(Session session, XenRef<Host> host) => new(session.Call("host.get_record", host.opaque_ref));
}

public class Host_metrics : XenObject<Host_metrics>
{
    internal Host_metrics(object? value)
    {
        memory_free = new Record(value).Long("memory_free");
    }

    public long memory_free { get; }

    public static Host_metrics get_record(Session session, XenRef<Host_metrics> metrics) =>
        new(session.Call("host_metrics.get_record", metrics.opaque_ref));
}
