// Stands in for the Virtuozzo management service (VMS) REST API (/api/0/) that Daldario.Viis.Hypervisors.Virtuozzo's and Daldario.Virtualization.Virtuozzo's
// clients call: POST auth (session cookie), /api/version, paged lists (page, limit) of nodes,
// clusters, machines, devices and virtual networks, one node (with its storage cluster), machine
// create/state/delete/status refresh, hard disks and network adapters, boot order, command
// execution in the guest (klconfig commands answer "KLCONFIG OK"; "klconfig network IFACE ADDRESS"
// gives the guest that address), the node's temporary root SSH keys, and the tasks that the
// changing calls answer with, all kept in memory. A state change stays RUNNING until its task is
// read. Settings: vms:user, vms:password, vms:address (the node's address, "127.0.0.1"),
// vms:guestIp (the address a running machine's adapters report until klconfig sets one,
// "192.0.2.20"), vms:authorizedKeys (a file where the node's root SSH keys are written, if set).
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace HostStandIns;

public class VmsStandIn : IStandIn
{
    private const int NodeId = 1, ClusterId = 1;

    private sealed record Device(int Id, int Index, string Type, string? ImagePath, int? NetworkId, string? Mac);

    private sealed class Machine
    {
        public required int Id { get; init; }
        public required Guid Uuid { get; init; }
        public required string Name { get; init; }
        public required string Description { get; init; }
        public string Status { get; set; } = "STOPPED";
        public required string GuestIp { get; set; }
        public List<Device> Devices { get; } = new();
        public JsonNode? BootOrder { get; set; }
    }

    private sealed class TaskState
    {
        public required string Id { get; init; }
        public string State { get; set; } = "SUCCEEDED";
        public string? Error { get; set; }
        public string? Output { get; set; }
        public Action? OnFirstRead { get; set; }
    }

    private static readonly string[] Networks = { "Public", "Private" };

    private readonly object _lock = new();
    private readonly HashSet<string> _sessions = new();
    private readonly Dictionary<int, Machine> _machines = new();
    private readonly Dictionary<string, TaskState> _tasks = new();
    private readonly Dictionary<long, string> _sshKeys = new();
    private int _lastId;
    private string _user = "", _password = "", _address = "127.0.0.1", _guestIp = "192.0.2.20";
    private string? _authorizedKeys;

    public string Name => "vms";

    public void Map(WebApplication app)
    {
        (_user, _password) = StandInHost.Credentials(app, Name);
        _address = app.Configuration["vms:address"] ?? _address;
        _guestIp = app.Configuration["vms:guestIp"] ?? _guestIp;
        _authorizedKeys = app.Configuration["vms:authorizedKeys"];
        app.MapPost("/api/0/auth", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            lock (_lock)
            {
                if (form["login"] != _user || form["password"] != _password)
                {
                    return Error(new ApiError(401, "UserUnauthorized", "Invalid login or password"));
                }

                var session = Guid.NewGuid().ToString("N");
                _sessions.Add(session);
                context.Response.Cookies.Append("session_id", session, new CookieOptions { Path = "/" });
                return Json(new JsonObject());
            }
        });
        app.Map("/api/{**path}", async (string path, HttpContext context) =>
        {
            var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            lock (_lock)
            {
                try
                {
                    if (!_sessions.Contains(context.Request.Cookies["session_id"] ?? ""))
                    {
                        throw new ApiError(401, "UserInvalidToken", "The session is not valid");
                    }

                    string? Parameter(string name) => (form?[name] ?? context.Request.Query[name]).FirstOrDefault();
                    return Json(Handle(context.Request.Method, path.Split('/'), Parameter, context.Request.Query));
                }
                catch (ApiError error)
                {
                    return Error(error);
                }
            }
        });
    }

    private JsonObject Handle(string method, string[] path, Func<string, string?> parameter, IQueryCollection query)
    {
        var vm = path.Length >= 3 && path[1] == "vm" ? GetMachine(int.Parse(path[2])) : null;
        // The allocatable space in the storage answer is not measured either: it starts at 200 GiB
        // and drops by 4 GiB for each machine, whatever its disks hold, so three machines leave
        // 188 GiB.
        return (method, path) switch
        {
            ("GET", ["version"]) => new JsonObject { ["version"] = new JsonObject { ["release"] = "7.0", ["build"] = "7.0.0-1" } },
            ("GET", ["0", "node"]) => Page("node_list", new[] { Node() }, query),
            ("GET", ["0", "node", var node]) => new JsonObject { ["node_info"] = Node(node) },
            ("GET", ["0", "node", var node, "vstorage_cluster_info"]) => new JsonObject
            {
                ["vstorage_cluster_info"] = new JsonObject
                {
                    ["stats"] = new JsonObject
                    {
                        ["cluster"] = new JsonObject
                        {
                            ["cluster_name"] = "vstorage1",
                            ["space"] = new JsonObject { ["allocatable"] = (200L << 30) - _machines.Count * (4L << 30) }
                        }
                    }
                }
            },
            ("GET", ["0", "cluster"]) => Page("cluster_list", new JsonNode[] { new JsonObject { ["cluster_id"] = ClusterId, ["name"] = "cluster1" } }, query),
            ("GET", ["0", "node" or "cluster", var owner, "v_network"]) when IsOwner(path[1], owner) =>
                Page("v_network_list", Networks.Select((name, index) => (JsonNode)Network(index + 1)).ToArray(), query),
            ("GET", ["0", "node" or "cluster", var owner, "v_network", var network]) when IsOwner(path[1], owner) =>
                new JsonObject { ["v_network_info"] = Network(int.TryParse(network, out var id) && id >= 1 && id <= Networks.Length ? id : throw NotFound("network")) },
            ("POST", ["0", "node", var node, "ssh_key"]) => AddSshKey(node, Required(parameter("public_key"))),
            ("DELETE", ["0", "node", var node, "ssh_key", var key]) => DeleteSshKey(node, long.Parse(key)),
            ("GET", ["0", "vm"]) => Page("vm_list", _machines.Values.Select(VmInfo).ToArray(), query),
            ("POST", ["0", "vm"]) => CreateMachine(parameter),
            ("GET", ["0", "vm", _]) => new JsonObject { ["vm_info"] = VmInfo(vm!) },
            ("DELETE", ["0", "vm", _]) => RunTask(() => _machines.Remove(vm!.Id), vm!.Status == "STOPPED" ? null : "The VM is not stopped"),
            ("POST", ["0", "vm", _, "state"]) => ChangeState(vm!, Required(parameter("operation"))),
            ("POST", ["0", "vm", _, "refresh_status"]) => RunTask(() => { }),
            ("GET", ["0", "vm", _, "device"]) => Page("device_list", vm!.Devices
                .Where(device => device.Type == query["device_type"])
                .Select(device => (JsonNode)new JsonObject
                {
                    // Unlike real guests, which report each adapter's own addresses, every adapter
                    // of a RUNNING machine reports the same single GuestIp with a fixed /24
                    // prefix, and adapters of machines in any other state report none.
                    ["device_id"] = device.Id,
                    ["device_index"] = device.Index,
                    ["mac_address"] = device.Mac,
                    ["virtual_network_id"] = device.NetworkId,
                    ["guest_ip_address"] = GuestToolsRunning(vm) ? new JsonArray($"{vm.GuestIp}/24") : null
                }).ToArray(), query),
            ("POST", ["0", "vm", _, "device"]) => AddDevice(vm!, parameter),
            ("DELETE", ["0", "vm", _, "device", var device]) =>
                RunTask(() => vm!.Devices.RemoveAll(known => known.Id.ToString() == device)),
            ("POST", ["0", "vm", _, "boot_order"]) => RunTask(() => vm!.BootOrder = JsonNode.Parse(Required(parameter("boot_devices")))),
            ("POST", ["0", "vm", _, "exec"]) => Execute(vm!, Required(parameter("command"))),
            ("GET", ["0", "task", var task]) => ReadTask(task),
            _ => throw NotFound("resource")
        };
    }

    private JsonObject CreateMachine(Func<string, string?> parameter)
    {
        Node(Required(parameter("node_id")));
        var name = Required(parameter("name"));
        if (_machines.Values.Any(machine => machine.Name == name))
        {
            throw new ApiError(409, "VmAlreadyExists", $"A VM named '{name}' exists");
        }

        var vm = new Machine { Id = ++_lastId, Uuid = Guid.NewGuid(), Name = name, Description = Required(parameter("description")), GuestIp = _guestIp };
        _machines[vm.Id] = vm;
        var result = RunTask(() => { });
        result["vm_info"] = VmInfo(vm);
        return result;
    }

    /// <summary>
    /// A machine starts only with a bootable hard disk; it runs (STARTING until the task is read).
    /// </summary>
    private JsonObject ChangeState(Machine vm, string operation)
    {
        // Starting here does not read the boot order or the disk images as a real machine's start
        // would: any HARD_DISK device counts as bootable, and the start succeeds once one exists.
        var (transient, final, error) = (operation, vm.Status) switch
        {
            ("vm_start", "STOPPED") when vm.Devices.All(device => device.Type != "HARD_DISK") => ("STOPPED", "STOPPED", "No bootable device"),
            ("vm_start", "STOPPED") or ("vm_resume", "PAUSED" or "SUSPENDED") => ("STARTING", "RUNNING", null),
            ("vm_stop", _) => ("STOPPING", "STOPPED", null),
            ("vm_reset", "RUNNING") => ("STARTING", "RUNNING", null),
            ("vm_pause", "RUNNING") => ("PAUSED", "PAUSED", null),
            ("vm_suspend", "RUNNING") => ("SUSPENDED", "SUSPENDED", null),
            _ => (vm.Status, vm.Status, $"Cannot {operation} a {vm.Status} VM")
        };
        vm.Status = transient;
        return RunTask(() => { }, error, () => vm.Status = final);
    }

    private JsonObject AddDevice(Machine vm, Func<string, string?> parameter)
    {
        var type = Required(parameter("device_type"));
        var device = type switch
        {
            "HARD_DISK" => new Device(++_lastId, vm.Devices.Count(known => known.Type == type), type, Required(parameter("image_path")), null, null),
            "NETWORK_ADAPTER" => new Device(++_lastId, vm.Devices.Count(known => known.Type == type), type, null,
                int.Parse(Required(parameter("virtual_network_id"))) is var network && network >= 1 && network <= Networks.Length ? network : throw NotFound("network"),
                parameter("mac_address") ?? $"00:1C:42:{Random.Shared.Next(256):X2}:{Random.Shared.Next(256):X2}:{Random.Shared.Next(256):X2}"),
            _ => throw new ApiError(400, "BadRequest", $"Unknown device type '{type}'")
        };
        var result = RunTask(() => vm.Devices.Add(device));
        result["device_info"] = new JsonObject { ["device_index"] = device.Index };
        return result;
    }

    /// <summary>
    /// Runs through the guest tools: a klconfig command run as its account (su klconfig -c "klconfig
    /// ...") answers as klconfig does, and "klconfig network IFACE ADDRESS ..." gives the guest that
    /// address.
    /// </summary>
    private JsonObject Execute(Machine vm, string command)
    {
        // Nothing is run in a guest here. Only a command of the exact form su klconfig -c
        // "klconfig ..." succeeds, and its output is always "KLCONFIG OK" whatever its arguments.
        // Every other command fails, even where a real guest would run it.
        var shellCommand = Regex.Match(command, "^su klconfig -c \"(.*)\"$").Groups[1].Value.Split(' ');
        var klconfig = shellCommand is ["klconfig", .. var arguments] ? arguments : [];
        var result = RunTask(() =>
            {
                if (klconfig is ["network", _, var address, ..])
                {
                    vm.GuestIp = address;
                }
            },
            !GuestToolsRunning(vm) ? "The guest tools are not running" : klconfig.Length > 0 ? null : $"Command failed: {command}");
        _tasks[(string)result["task_info"]!["task_id"]!].Output = klconfig.Length > 0 ? "KLCONFIG OK" : null;
        return result;
    }

    private JsonObject AddSshKey(string node, string publicKey)
    {
        Node(node);
        var id = ++_lastId;
        _sshKeys[id] = publicKey.Trim();
        WriteAuthorizedKeys();
        return new JsonObject { ["public_key_info"] = new JsonObject { ["public_key_id"] = id } };
    }

    private JsonObject DeleteSshKey(string node, long id)
    {
        Node(node);
        if (!_sshKeys.Remove(id))
        {
            throw NotFound("public key");
        }

        WriteAuthorizedKeys();
        return new JsonObject();
    }

    private void WriteAuthorizedKeys()
    {
        if (_authorizedKeys != null)
        {
            File.WriteAllLines(_authorizedKeys, _sshKeys.Values);
        }
    }

    /// <summary>
    /// With untilRead the task stays RUNNING until it is read, which finishes it.
    /// </summary>
    private JsonObject RunTask(Action work, string? error = null, Action? untilRead = null)
    {
        // Unlike a real server, whose tasks finish on their own over time, a task here never
        // advances by itself. With untilRead it stays RUNNING at 50 percent until ReadTask is
        // called for its id.
        var task = new TaskState { Id = Guid.NewGuid().ToString() };
        if (error == null)
        {
            work();
            (task.State, task.OnFirstRead) = untilRead == null ? ("SUCCEEDED", null) : ("RUNNING", untilRead);
        }
        else
        {
            (task.State, task.Error) = ("FAILED", error);
        }

        _tasks[task.Id] = task;
        return new JsonObject { ["task_info"] = TaskInfo(task) };
    }

    private JsonObject ReadTask(string id)
    {
        var task = _tasks.GetValueOrDefault(id) ?? throw NotFound("task");
        if (task.OnFirstRead is { } onFirstRead)
        {
            onFirstRead();
            (task.State, task.OnFirstRead) = ("SUCCEEDED", null);
        }

        return new JsonObject { ["task_info"] = TaskInfo(task) };
    }

    private static JsonObject TaskInfo(TaskState task) => new()
    {
        ["task_id"] = task.Id,
        ["state"] = task.State,
        ["progress"] = task.State == "RUNNING" ? 50 : 100,
        ["error_message"] = task.Error,
        ["output"] = task.Output
    };

    private static bool GuestToolsRunning(Machine vm) => vm.Status == "RUNNING";

    private static bool IsOwner(string kind, string id) => id == (kind == "node" ? NodeId : ClusterId).ToString() ? true : throw NotFound(kind);

    /// <summary>
    /// Free memory here is not measured as a real node's is: it starts at 16 GiB and drops by 2 GiB
    /// for each RUNNING machine, so two running machines leave 12 GiB. The name, CPU counts and
    /// product strings are fixed.
    /// </summary>
    private JsonObject Node(string? id = null) => id == null || id == NodeId.ToString() ? new JsonObject
    {
        ["node_id"] = NodeId,
        ["name"] = "node1",
        ["cluster_id"] = ClusterId,
        ["vstorage_cluster_id"] = 1,
        ["ip_address"] = _address,
        ["status"] = "ONLINE",
        ["maintenance_status"] = "NONE",
        ["virt_product"] = "Virtuozzo Hybrid Server 7.0",
        ["os"] = "Virtuozzo Linux 7",
        ["hw_info"] = new JsonObject { ["cpu"] = new JsonObject { ["cores"] = 8, ["sockets"] = 2 } },
        ["metrics"] = new JsonObject { ["free_memory"] = (16L << 30) - _machines.Values.Count(vm => vm.Status == "RUNNING") * (2L << 30) }
    } : throw NotFound("node");

    private static JsonObject Network(int id) => new() { ["virtual_network_id"] = id, ["name"] = Networks[id - 1] };

    private JsonObject VmInfo(Machine vm) => new()
    {
        ["vm_id"] = vm.Id,
        ["uuid"] = vm.Uuid.ToString(),
        ["name"] = vm.Name,
        ["description"] = vm.Description,
        ["status"] = vm.Status,
        ["guest_tools_state"] = GuestToolsRunning(vm) ? "INSTALLED" : "NOT_RUNNING",
        ["node_id"] = NodeId,
        ["cluster_id"] = ClusterId
    };

    private Machine GetMachine(int id) => _machines.GetValueOrDefault(id) ?? throw NotFound("VM");

    private static JsonObject Page(string name, IReadOnlyCollection<JsonNode> items, IQueryCollection query)
    {
        var limit = int.TryParse(query["limit"], out var pageSize) && pageSize > 0 ? pageSize : 100;
        var page = int.TryParse(query["page"], out var number) && number > 0 ? number : 1;
        return new JsonObject
        {
            [name] = new JsonObject
            {
                ["total"] = items.Count,
                ["items"] = new JsonArray(items.Skip((page - 1) * limit).Take(limit).Select(item => item.DeepClone()).ToArray())
            }
        };
    }

    private static string Required(string? value, [CallerArgumentExpression(nameof(value))] string name = "") =>
        value ?? throw new ApiError(400, "BadRequest", $"{name} is missing");

    private static ApiError NotFound(string what) => new(404, "NotFound", $"The {what} is not found");

    private static IResult Json(JsonObject body)
    {
        body["request_id"] = Guid.NewGuid().ToString();
        return StandInHost.Json(body);
    }

    private static IResult Error(ApiError error) => StandInHost.Json(
        new JsonObject { ["request_id"] = Guid.NewGuid().ToString(), ["code"] = error.Code, ["message"] = error.Message }, error.Status);
}
