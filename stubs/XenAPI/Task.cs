// Stand-in for the XenAPI client library (not served by any registry): the host's tasks, which
// asynchronous calls return and HTTP transfers report to. Written from the project's callers.
namespace XenAPI;

public enum task_status_type
{
    pending,
    success,
    failure,
    cancelling,
    cancelled
}

public class Task : XenObject<Task>
{
    public static XenRef<Task> create(Session session, string label, string description) =>
        XenRef<Task>.Create((string)session.Call("task.create", label, description)!);

    public static string get_name_label(Session session, XenRef<Task> task) => (string)session.Call("task.get_name_label", task.opaque_ref)!;

    public static task_status_type get_status(Session session, XenRef<Task> task) =>
        Record.Enum<task_status_type>(session.Call("task.get_status", task.opaque_ref));

    /// <summary>
    /// From 0 to 1.
    /// </summary>
    public static double get_progress(Session session, XenRef<Task> task) => Convert.ToDouble(session.Call("task.get_progress", task.opaque_ref));

    /// <summary>
    /// The XML-RPC value the task ended with, as text, e.g. a new object's reference.
    /// </summary>
    public static string get_result(Session session, XenRef<Task> task) => (string)session.Call("task.get_result", task.opaque_ref)!;

    public static string[] get_error_info(Session session, XenRef<Task> task) =>
        ((object?[])session.Call("task.get_error_info", task.opaque_ref)!).Select(item => item?.ToString() ?? string.Empty).ToArray();

    public static void cancel(Session session, XenRef<Task> task) => session.Call("task.cancel", task.opaque_ref);
}
