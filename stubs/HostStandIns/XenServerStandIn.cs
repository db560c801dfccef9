// Stands in for a XenServer (Citrix Hypervisor) host: the XenAPI over XML-RPC at POST / (answers
// {Status, Value} or {Status: Failure, ErrorDescription}) with the session, host, host_metrics,
// network, PBD, SR, VM, VM_guest_metrics, VIF, VBD, VDI and task calls that Daldario.Viis.Hypervisors.Xen, Daldario.Virtualization.Xen and Daldario.Viis.Infrastructures.Model make
// ("Async." calls answer with a task that has already ended), and the VM import by HTTP
// (PUT /import?session_id=&task_id=&sr_id=: the body becomes the disk of a new halted VM, named in
// the task's result). One host with local and shared storage, a pool network and the management
// network, its control domain, a web server VM, an SVM (other_config svm_version) and a template
// are kept in memory and changed by the calls. Settings: xen:user, xen:password, xen:https=true
// (the clients use HTTPS), xen:guestIp: the address a running VM reports (default 127.0.0.1,
// where the SSH test host answers for an SVM).
using System.Globalization;
using System.Xml.Linq;

namespace HostStandIns;

public class XenServerStandIn : IStandIn
{
    private const string NullRef = "OpaqueRef:NULL";

    private sealed class XenFailure(params string[] description) : Exception(string.Join(" ", description))
    {
        public string[] Description { get; } = description;
    }

    private sealed record XenObject(string Class, string Ref, Dictionary<string, object?> Fields);

    private readonly object _lock = new();
    private readonly Dictionary<string, XenObject> _objects = new();
    private readonly HashSet<string> _sessions = new();
    private string _user = "", _password = "", _guestIp = "", _hostRef = "";
    private int _lastId;

    public string Name => "xen";

    public void Map(WebApplication app)
    {
        (_user, _password) = StandInHost.Credentials(app, Name);
        _guestIp = app.Configuration["xen:guestIp"] ?? "127.0.0.1";
        CreateInventory();

        app.MapPost("/", async (HttpContext context) =>
        {
            var call = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
            var method = (string)call.Root!.Element("methodName")!;
            var parameters = call.Root.Element("params")?.Elements("param").Select(param => Decode(param.Element("value")!)).ToArray() ?? Array.Empty<object?>();
            XElement answer;
            try
            {
                object? value;
                lock (_lock)
                {
                    value = Call(method, parameters);
                }

                answer = Encode(new Dictionary<string, object?> { ["Status"] = "Success", ["Value"] = value });
            }
            catch (XenFailure failure)
            {
                answer = Encode(new Dictionary<string, object?> { ["Status"] = "Failure", ["ErrorDescription"] = failure.Description });
            }

            return Results.Content(new XDocument(new XElement("methodResponse", new XElement("params", new XElement("param", answer))))
                .ToString(SaveOptions.DisableFormatting), "text/xml");
        });

        // The upload body is not parsed as a VM export: only its length is counted, and that
        // length becomes the new disk's virtual size, whereas a real host reads the image format.
        app.MapPut("/import", async (HttpContext context) =>
        {
            long size = 0;
            var buffer = new byte[81920];
            for (int read; (read = await context.Request.Body.ReadAsync(buffer, context.RequestAborted)) > 0;)
            {
                size += read;
            }

            lock (_lock)
            {
                var query = context.Request.Query;
                if (!_sessions.Contains(query["session_id"].ToString()))
                {
                    return Results.Unauthorized();
                }

                var task = Get("task", query["task_id"].ToString());
                try
                {
                    var virtualMachine = Import(Get("SR", query["sr_id"].ToString()), size);
                    Finish(task, $"<value><array><data><value>{virtualMachine.Ref}</value></data></array></value>");
                }
                catch (XenFailure failure)
                {
                    task.Fields["status"] = "failure";
                    task.Fields["error_info"] = failure.Description;
                }

                return Results.Ok();
            }
        });
    }

    private void CreateInventory()
    {
        var host = Add("host", new() { ["name_label"] = "xen-host", ["address"] = "127.0.0.1", ["enabled"] = true, ["other_config"] = Map(),
            ["cpu_configuration"] = Map(), ["cpu_info"] = Map(("cpu_count", "8"), ("socket_count", "2")), ["PBDs"] = new List<object?>(),
            ["resident_VMs"] = new List<object?>(), ["software_version"] = Map(("product_version", "8.2.1"), ("linux", "4.19.0+1")) });
        _hostRef = host.Ref;
        host.Fields["metrics"] = Add("host_metrics", new() { ["memory_free"] = (16L << 30).ToString(CultureInfo.InvariantCulture) }).Ref;
        Add("network", new() { ["name_label"] = "Pool-wide network associated with eth0", ["other_config"] = Map() });
        Add("network", new() { ["name_label"] = "Host internal management network", ["other_config"] = Map(("is_host_internal_management_network", "true")) });
        foreach (var (name, type, pbdCount) in new[] { ("Local storage", "lvm", 1), ("NFS storage", "nfs", 2) })
        {
            var storage = Add("SR", new() { ["name_label"] = name, ["type"] = type, ["physical_size"] = (100L << 30).ToString(CultureInfo.InvariantCulture),
                ["physical_utilisation"] = (10L << 30).ToString(CultureInfo.InvariantCulture) });
            storage.Fields["PBDs"] = Enumerable.Range(0, pbdCount).Select(_ => (object?)Add("PBD", new() { ["SR"] = storage.Ref }).Ref).ToList();
            Refs(host, "PBDs").Add(Refs(storage, "PBDs")[0]);
        }

        AddVirtualMachine("Control domain on host: xen-host", ("is_control_domain", true));
        AddVirtualMachine("Debian template", ("is_a_template", true));
        var webServer = AddVirtualMachine("web server");
        AddDisk(webServer, (string)Refs(host, "PBDs").Select(pbd => Get("PBD", (string)pbd!).Fields["SR"]).First()!, 1L << 30);
        PowerOn(webServer);
        var svm = AddVirtualMachine("svm-1", ("other_config", Map(("svm_version", "6.2.0.100"))), ("affinity", _hostRef));
        AddDisk(svm, (string)Get("PBD", (string)Refs(host, "PBDs")[1]!).Fields["SR"]!, 1L << 30);
        Refs(svm, "VBDs").Add(Add("VBD", new() { ["VM"] = svm.Ref, ["VDI"] = NullRef, ["type"] = "CD" }).Ref);
    }

    private object? Call(string method, object?[] parameters)
    {
        if (method == "session.login_with_password")
        {
            if ((string?)parameters[0] != _user || (string?)parameters[1] != _password)
            {
                throw new XenFailure("SESSION_AUTHENTICATION_FAILED", (string?)parameters[0] ?? "", "Authentication failure");
            }

            var session = $"OpaqueRef:session-{Guid.NewGuid()}";
            _sessions.Add(session);
            return session;
        }

        if (parameters.Length == 0 || !_sessions.Contains(parameters[0] as string ?? ""))
        {
            throw new XenFailure("SESSION_INVALID", parameters.FirstOrDefault()?.ToString() ?? "");
        }

        var isAsync = method.StartsWith("Async.", StringComparison.Ordinal);
        var name = isAsync ? method["Async.".Length..] : method;
        var className = name[..name.IndexOf('.')];
        var action = name[(className.Length + 1)..];
        var args = parameters.Skip(1).ToArray();
        if (isAsync)
        {
            var task = NewTask(name);
            try
            {
                Finish(task, Run(className, action, args) is string result ? $"<value>{result}</value>" : "");
            }
            catch (XenFailure failure)
            {
                task.Fields["status"] = "failure";
                task.Fields["error_info"] = failure.Description;
            }

            return task.Ref;
        }

        return Run(className, action, args);
    }

    private object? Run(string className, string action, object?[] args)
    {
        var target = args.FirstOrDefault() as string;
        switch (className, action)
        {
            case ("session", "logout"):
                _sessions.Remove(target!);
                return "";
            case ("session", "get_this_host"):
                return _hostRef;
            case ("session", "get_uuid"):
                // The session's uuid call answers with the session reference itself, whereas a
                // real host returns a separate uuid.
                return target;
            case ("session", "get_pool"):
                return false;
            case ("host", "get_software_version"):
                return Get("host", target!).Fields["software_version"];
            case ("task", "create"):
                return NewTask(target!).Ref;
            case ("VM", "set_PV_args" or "set_name_label" or "set_name_description"):
                Get("VM", target!).Fields[action["set_".Length..]] = args[1];
                return "";
            case ("VM", "add_to_other_config"):
                ((Dictionary<string, object?>)Get("VM", target!).Fields["other_config"]!)[(string)args[1]!] = args[2];
                return "";
            // Memory limits are stored in argument order exactly as given, without the check a
            // real host makes that static and dynamic limits fit inside each other.
            case ("VM", "set_memory_limits"):
                var limits = Get("VM", target!);
                foreach (var (field, value) in new[] { "memory_static_min", "memory_static_max", "memory_dynamic_min", "memory_dynamic_max" }.Zip(args.Skip(1)))
                {
                    limits.Fields[field] = value?.ToString();
                }

                return "";
            // The start_paused and force arguments are ignored, so start always leaves the machine
            // Running; a real host leaves it Paused when start_paused is true.
            case ("VM", "start" or "resume" or "unpause"):
                var started = Get("VM", target!);
                RequirePowerState(started, action switch { "start" => "Halted", "resume" => "Suspended", _ => "Paused" });
                PowerOn(started);
                return "";
            case ("VM", "clean_shutdown"):
                var stopped = Get("VM", target!);
                RequirePowerState(stopped, "Running");
                stopped.Fields["power_state"] = "Halted";
                RemoveGuestMetrics(stopped);
                Refs(Get("host", _hostRef), "resident_VMs").Remove(stopped.Ref);
                stopped.Fields["resident_on"] = NullRef;
                return "";
            // Reboot only checks that the machine is running and changes nothing, whereas a real
            // host restarts the guest.
            case ("VM", "clean_reboot"):
                RequirePowerState(Get("VM", target!), "Running");
                return "";
            case ("VM", "destroy"):
                var destroyed = Get("VM", target!);
                RequirePowerState(destroyed, "Halted");
                foreach (var device in Refs(destroyed, "VBDs").Concat(Refs(destroyed, "VIFs")).ToList())
                {
                    _objects.Remove((string)device!);
                }

                _objects.Remove(destroyed.Ref);
                return "";
            case ("VIF", "create"):
                return CreateInterface(args[0] as Dictionary<string, object?> ?? throw new XenFailure("FIELD_TYPE_ERROR", "record"));
            case ("VIF", "destroy"):
                var vif = Get("VIF", target!);
                Refs(Get("VM", (string)vif.Fields["VM"]!), "VIFs").Remove(vif.Ref);
                _objects.Remove(vif.Ref);
                return "";
            case ("VDI", "destroy"):
                var vdi = Get("VDI", target!);
                if (_objects.Values.Any(vbd => vbd.Class == "VBD" && (string?)vbd.Fields["VDI"] == vdi.Ref && (string?)Get("VM", (string)vbd.Fields["VM"]!).Fields["power_state"] == "Running"))
                {
                    throw new XenFailure("VDI_IN_USE", vdi.Ref, "destroy");
                }

                foreach (var vbd in _objects.Values.Where(vbd => vbd.Class == "VBD" && (string?)vbd.Fields["VDI"] == vdi.Ref))
                {
                    vbd.Fields["VDI"] = NullRef;
                }

                var storage = Get("SR", (string)vdi.Fields["SR"]!);
                storage.Fields["physical_utilisation"] = (long.Parse((string)storage.Fields["physical_utilisation"]!) - long.Parse((string)vdi.Fields["virtual_size"]!)).ToString(CultureInfo.InvariantCulture);
                _objects.Remove(vdi.Ref);
                return "";
            // Refreshing storage only checks that the reference names an SR. Sizes change only
            // when disks are added or destroyed here, not through a rescan as on a real host.
            case ("SR", "update"):
                Get("SR", target!);
                return "";
            case ("task", "cancel"):
                var cancelled = Get("task", target!);
                if ((string?)cancelled.Fields["status"] == "pending")
                {
                    cancelled.Fields["status"] = "cancelled";
                }

                return "";
            case (_, "get_all"):
                return _objects.Values.Where(found => found.Class == className).Select(found => (object?)found.Ref).ToArray();
            case (_, "get_all_records"):
                return _objects.Values.Where(found => found.Class == className).ToDictionary(found => found.Ref, found => (object?)Record(found));
            case (_, "get_record"):
                return Record(Get(className, target!));
            case (_, _) when action.StartsWith("get_", StringComparison.Ordinal) && Get(className, target!).Fields.TryGetValue(action[4..], out var field):
                return field;
            default:
                throw new XenFailure("MESSAGE_METHOD_UNKNOWN", $"{className}.{action}");
        }
    }

    private XenObject Add(string className, Dictionary<string, object?> fields)
    {
        var added = new XenObject(className, $"OpaqueRef:{className.ToLowerInvariant()}-{++_lastId}", fields);
        fields["uuid"] = Guid.NewGuid().ToString();
        _objects[added.Ref] = added;
        return added;
    }

    private XenObject Get(string className, string reference) =>
        _objects.TryGetValue(reference, out var found) && found.Class == className ? found : throw new XenFailure("HANDLE_INVALID", className, reference);

    private static Dictionary<string, object?> Record(XenObject found) => new(found.Fields);

    private static List<object?> Refs(XenObject owner, string field) => (List<object?>)owner.Fields[field]!;

    private static Dictionary<string, object?> Map(params (string Key, string Value)[] entries) =>
        entries.ToDictionary(entry => entry.Key, entry => (object?)entry.Value);

    private XenObject AddVirtualMachine(string name, params (string Field, object? Value)[] fields)
    {
        var virtualMachine = Add("VM", new()
        {
            ["name_label"] = name, ["name_description"] = "", ["power_state"] = "Halted", ["is_a_template"] = false, ["is_a_snapshot"] = false,
            ["is_control_domain"] = false, ["other_config"] = Map(), ["guest_metrics"] = NullRef, ["affinity"] = NullRef, ["resident_on"] = NullRef,
            ["VIFs"] = new List<object?>(), ["VBDs"] = new List<object?>(), ["PV_args"] = "", ["memory_static_max"] = (1L << 30).ToString(CultureInfo.InvariantCulture)
        });
        foreach (var (field, value) in fields)
        {
            virtualMachine.Fields[field] = value;
        }

        if (virtualMachine.Fields["is_control_domain"] is true)
        {
            PowerOn(virtualMachine);
        }

        return virtualMachine;
    }

    private void AddDisk(XenObject virtualMachine, string storageReference, long size)
    {
        var storage = Get("SR", storageReference);
        var vdi = Add("VDI", new() { ["SR"] = storage.Ref, ["virtual_size"] = size.ToString(CultureInfo.InvariantCulture) });
        storage.Fields["physical_utilisation"] = (long.Parse((string)storage.Fields["physical_utilisation"]!) + size).ToString(CultureInfo.InvariantCulture);
        Refs(virtualMachine, "VBDs").Add(Add("VBD", new() { ["VM"] = virtualMachine.Ref, ["VDI"] = vdi.Ref, ["type"] = "Disk" }).Ref);
    }

    /// <summary>
    /// The imported machine is halted, with the uploaded image as its disk and no interfaces.
    /// </summary>
    private XenObject Import(XenObject storage, long size)
    {
        var virtualMachine = AddVirtualMachine("Imported VM");
        AddDisk(virtualMachine, storage.Ref, size);
        return virtualMachine;
    }

    /// <summary>
    /// A running machine is resident on the host and reports its address in its guest metrics.
    /// </summary>
    private void PowerOn(XenObject virtualMachine)
    {
        virtualMachine.Fields["power_state"] = "Running";
        virtualMachine.Fields["resident_on"] = _hostRef;
        Refs(Get("host", _hostRef), "resident_VMs").Add(virtualMachine.Ref);
        if (virtualMachine.Fields["is_control_domain"] is not true)
        {
            virtualMachine.Fields["guest_metrics"] = Add("VM_guest_metrics", new() { ["networks"] = Map(("0/ip", _guestIp)) }).Ref;
        }
    }

    private void RemoveGuestMetrics(XenObject virtualMachine)
    {
        _objects.Remove((string)virtualMachine.Fields["guest_metrics"]!);
        virtualMachine.Fields["guest_metrics"] = NullRef;
    }

    private static void RequirePowerState(XenObject virtualMachine, string expected)
    {
        if ((string?)virtualMachine.Fields["power_state"] != expected)
        {
            throw new XenFailure("VM_BAD_POWER_STATE", virtualMachine.Ref, expected.ToLowerInvariant(), ((string)virtualMachine.Fields["power_state"]!).ToLowerInvariant());
        }
    }

    private string CreateInterface(Dictionary<string, object?> record)
    {
        var virtualMachine = Get("VM", (string)record["VM"]!);
        var network = Get("network", (string)record["network"]!);
        if (Refs(virtualMachine, "VIFs").Any(vif => (string?)Get("VIF", (string)vif!).Fields["device"] == (string?)record["device"]))
        {
            throw new XenFailure("DEVICE_ALREADY_EXISTS", (string)record["device"]!);
        }

        var mac = record["MAC"] as string is { Length: > 0 } given
            ? given
            : $"4a:{Random.Shared.Next(256):x2}:{Random.Shared.Next(256):x2}:{Random.Shared.Next(256):x2}:{Random.Shared.Next(256):x2}:{Random.Shared.Next(256):x2}";
        var vif = Add("VIF", new() { ["VM"] = virtualMachine.Ref, ["network"] = network.Ref, ["device"] = record["device"], ["MAC"] = mac });
        Refs(virtualMachine, "VIFs").Add(vif.Ref);
        return vif.Ref;
    }

    private XenObject NewTask(string name) =>
        Add("task", new() { ["name_label"] = name, ["status"] = "pending", ["progress"] = 0.0, ["result"] = "", ["error_info"] = Array.Empty<string>() });

    private static void Finish(XenObject task, string result)
    {
        task.Fields["status"] = "success";
        task.Fields["progress"] = 1.0;
        task.Fields["result"] = result;
    }

    private static XElement Encode(object? value) => new("value", value switch
    {
        null => new XElement("string", ""),
        string text => new XElement("string", text),
        bool flag => new XElement("boolean", flag ? "1" : "0"),
        int number => new XElement("int", number),
        double number => new XElement("double", number.ToString(CultureInfo.InvariantCulture)),
        Dictionary<string, object?> map => new XElement("struct", map.Select(member => new XElement("member", new XElement("name", member.Key), Encode(member.Value)))),
        System.Collections.IEnumerable items => new XElement("array", new XElement("data", items.Cast<object?>().Select(Encode))),
        _ => new XElement("string", Convert.ToString(value, CultureInfo.InvariantCulture))
    });

    private static object? Decode(XElement value)
    {
        var typed = value.Elements().FirstOrDefault();
        return typed?.Name.LocalName switch
        {
            null => value.Value,
            "int" or "i4" => int.Parse(typed.Value, CultureInfo.InvariantCulture),
            "boolean" => typed.Value == "1",
            "double" => double.Parse(typed.Value, CultureInfo.InvariantCulture),
            "array" => typed.Element("data")!.Elements("value").Select(Decode).ToArray(),
            "struct" => typed.Elements("member").ToDictionary(member => (string)member.Element("name")!, member => Decode(member.Element("value")!)),
            _ => typed.Value
        };
    }
}
