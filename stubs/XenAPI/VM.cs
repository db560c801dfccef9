// Stand-in for the XenAPI client library (not served by any registry): virtual machine calls the
// project makes. Written from the project's callers.
namespace XenAPI;

public enum vm_power_state
{
    Halted,
    Paused,
    Running,
    Suspended,
    unknown
}

public class VM : XenObject<VM>
{
    /// <summary>
    /// Only these fields of the record are read and the rest are dropped, whereas the library's
    /// class carries every field.
    /// </summary>
    internal VM(object? value)
    {
        var record = new Record(value);
        uuid = record.String("uuid");
        name_label = record.String("name_label");
        is_a_template = record.Bool("is_a_template");
        is_a_snapshot = record.Bool("is_a_snapshot");
        is_control_domain = record.Bool("is_control_domain");
        // A power state name that is not in the enum becomes Halted, the enum's first value,
        // whereas the library gives unknown.
        power_state = Record.Enum<vm_power_state>(record.String("power_state"));
        other_config = record.Map("other_config");
        guest_metrics = record.Ref<VM_guest_metrics>("guest_metrics");
        affinity = record.Ref<Host>("affinity");
        resident_on = record.Ref<Host>("resident_on");
    }

    public string uuid { get; }
    public string name_label { get; }
    public bool is_a_template { get; }
    public bool is_a_snapshot { get; }
    public bool is_control_domain { get; }
    public vm_power_state power_state { get; }
    public Dictionary<string, string> other_config { get; }
    public XenRef<VM_guest_metrics> guest_metrics { get; }
    public XenRef<Host> affinity { get; }
    public XenRef<Host> resident_on { get; }

    public static List<XenRef<VM>> get_all(Session session) => Record.ToRefs<VM>(session.Call("VM.get_all"));

    public static VM get_record(Session session, XenRef<VM> vm) => new(session.Call("VM.get_record", vm.opaque_ref));

    public static string get_uuid(Session session, XenRef<VM> vm) => (string)session.Call("VM.get_uuid", vm.opaque_ref)!;

    public static string get_name_label(Session session, XenRef<VM> vm) => (string)session.Call("VM.get_name_label", vm.opaque_ref)!;

    public static vm_power_state get_power_state(Session session, XenRef<VM> vm) =>
        Record.Enum<vm_power_state>(session.Call("VM.get_power_state", vm.opaque_ref));

    public static List<XenRef<VIF>> get_VIFs(Session session, XenRef<VM> vm) => Record.ToRefs<VIF>(session.Call("VM.get_VIFs", vm.opaque_ref));

    public static List<XenRef<VBD>> get_VBDs(Session session, XenRef<VM> vm) => Record.ToRefs<VBD>(session.Call("VM.get_VBDs", vm.opaque_ref));

    public static string get_PV_args(Session session, XenRef<VM> vm) => (string)session.Call("VM.get_PV_args", vm.opaque_ref)!;

    public static void set_PV_args(Session session, XenRef<VM> vm, string value) => session.Call("VM.set_PV_args", vm.opaque_ref, value);

    public static void set_name_label(Session session, XenRef<VM> vm, string value) => session.Call("VM.set_name_label", vm.opaque_ref, value);

    public static void set_name_description(Session session, XenRef<VM> vm, string value) =>
        session.Call("VM.set_name_description", vm.opaque_ref, value);

    /// <summary>
    /// Sizes in bytes.
    /// </summary>
    public static void set_memory_limits(Session session, XenRef<VM> vm, long static_min, long static_max, long dynamic_min, long dynamic_max) =>
        session.Call("VM.set_memory_limits", vm.opaque_ref, static_min, static_max, dynamic_min, dynamic_max);

    public static void add_to_other_config(Session session, XenRef<VM> vm, string key, string value) =>
        session.Call("VM.add_to_other_config", vm.opaque_ref, key, value);

    public static XenRef<Task> async_start(Session session, XenRef<VM> vm, bool start_paused, bool force) =>
        session.CallAsync("VM.start", vm.opaque_ref, start_paused, force);

    public static XenRef<Task> async_resume(Session session, XenRef<VM> vm, bool start_paused, bool force) =>
        session.CallAsync("VM.resume", vm.opaque_ref, start_paused, force);

    public static XenRef<Task> async_unpause(Session session, XenRef<VM> vm) => session.CallAsync("VM.unpause", vm.opaque_ref);

    public static XenRef<Task> async_clean_shutdown(Session session, XenRef<VM> vm) => session.CallAsync("VM.clean_shutdown", vm.opaque_ref);

    public static XenRef<Task> async_clean_reboot(Session session, XenRef<VM> vm) => session.CallAsync("VM.clean_reboot", vm.opaque_ref);

    public static XenRef<Task> async_destroy(Session session, XenRef<VM> vm) => session.CallAsync("VM.destroy", vm.opaque_ref);
}

public class VM_guest_metrics : XenObject<VM_guest_metrics>
{
    internal VM_guest_metrics(object? value)
    {
        networks = new Record(value).Map("networks");
    }

    /// <summary>
    /// Addresses the guest reports, keyed e.g. "0/ip".
    /// </summary>
    public Dictionary<string, string> networks { get; }

    public static VM_guest_metrics get_record(Session session, XenRef<VM_guest_metrics> metrics) =>
        new(session.Call("VM_guest_metrics.get_record", metrics.opaque_ref));
}
