// Stands in for the REST API of a Proxmox VE node (/api2/json) that Daldario.Viis.Hypervisors.Proxmox's and Daldario.Virtualization.Proxmox's clients call:
// ticket login (POST access/ticket; PVEAuthCookie cookie, CSRFPreventionToken header on writes),
// version, nodes, the node's status, network, storage and tasks, cluster/nextid, and the node's qemu
// machines (create, config, status, start/shutdown/stop/suspend, the guest agent's addresses,
// delete), kept in memory. Every write answers with a task id (UPID) whose status is then read.
// Settings: proxmox:user (with realm, e.g. root@pam), proxmox:password, proxmox:node (name, "pve"),
// proxmox:address (the node's address, "127.0.0.1"), proxmox:guestIp (the address a running
// machine's guest agent reports, "192.0.2.10"), proxmox:volumes (a directory of the node where the
// disks of LVM storages are made as files, writable by all, like the SSH test host's lvcreate does;
// if set).
using System.Collections.Specialized;
using System.Text.Json.Nodes;
using System.Web;

namespace HostStandIns;

/// <summary>
/// Keeps a node's tickets, machines, task results and storage space in memory under one lock; the
/// login route issues a ticket whose cookie and CSRF token gate the other /api2/json routes, which
/// Handle dispatches by method and path segments.
/// </summary>
public class ProxmoxStandIn : IStandIn
{
    private sealed record Ticket(string Value, string CsrfToken);

    private sealed class Machine
    {
        public required int Id { get; init; }
        public required JsonObject Config { get; init; }
        public string Status { get; set; } = "stopped";
        public string QmpStatus { get; set; } = "stopped";
    }

    private readonly object _lock = new();
    private readonly List<Ticket> _tickets = new();
    private readonly Dictionary<int, Machine> _machines = new();
    private readonly Dictionary<string, string> _tasks = new();
    private readonly Dictionary<string, long> _storages = new() { ["local-lvm"] = 100L << 30, ["local"] = 50L << 30 };
    private string _user = "", _password = "", _node = "pve", _address = "127.0.0.1", _guestIp = "192.0.2.10";
    private string? _volumes;

    public string Name => "proxmox";

    public void Map(WebApplication app)
    {
        (_user, _password) = StandInHost.Credentials(app, Name);
        _node = app.Configuration["proxmox:node"] ?? _node;
        _address = app.Configuration["proxmox:address"] ?? _address;
        _guestIp = app.Configuration["proxmox:guestIp"] ?? _guestIp;
        _volumes = app.Configuration["proxmox:volumes"];
        app.MapPost("/api2/json/access/ticket", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            lock (_lock)
            {
                if (form["username"] != _user || form["password"] != _password)
                {
                    return Results.StatusCode(StatusCodes.Status401Unauthorized);
                }

                var ticket = new Ticket($"PVE:{_user}:{Guid.NewGuid():N}", Guid.NewGuid().ToString("N"));
                _tickets.Add(ticket);
                var privileges = (string privilege) => new JsonObject { [privilege] = 1 };
                return Data(new JsonObject
                {
                    ["ticket"] = ticket.Value,
                    ["CSRFPreventionToken"] = ticket.CsrfToken,
                    ["username"] = _user,
                    ["cap"] = new JsonObject { ["dc"] = privileges("Sys.Audit"), ["nodes"] = privileges("Sys.Audit"), ["vms"] = privileges("VM.Audit") }
                });
            }
        });
        app.Map("/api2/json/{**path}", (string path, HttpContext context) =>
        {
            lock (_lock)
            {
                var ticket = _tickets.FirstOrDefault(known => known.Value == context.Request.Cookies["PVEAuthCookie"]);
                if (ticket == null || (!HttpMethods.IsGet(context.Request.Method) && context.Request.Headers["CSRFPreventionToken"] != ticket.CsrfToken))
                {
                    return Results.StatusCode(StatusCodes.Status401Unauthorized);
                }

                try
                {
                    return Handle(context.Request.Method, path.Split('/'), HttpUtility.ParseQueryString(context.Request.QueryString.Value ?? ""));
                }
                catch (KeyNotFoundException)
                {
                    return Results.NotFound();
                }
                catch (InvalidOperationException error)
                {
                    return Results.Problem(error.Message, statusCode: 500);
                }
            }
        });
    }

    private IResult Handle(string method, string[] path, NameValueCollection query)
    {
        var vmId = path.Length >= 4 && path[2] == "qemu" ? int.Parse(path[3]) : 0;
        // The version, CPU, kernel and network are fixed values here, whereas Proxmox VE reports
        // the node's own; a task's status is always stopped, as its work is done before its id is
        // returned.
        return (method, path) switch
        {
            ("GET", ["version"]) => Data(new JsonObject { ["version"] = "7.4", ["release"] = "7.4", ["repoid"] = "stand-in" }),
            ("GET", ["nodes"]) => Data(new JsonArray(new JsonObject { ["node"] = _node, ["id"] = "node/" + _node, ["status"] = "online" })),
            ("GET", ["cluster", "nextid"]) => Data(Enumerable.Range(100, 1000).First(id => !_machines.ContainsKey(id)).ToString()),
            (_, ["nodes", var node, ..]) when node != _node => throw new KeyNotFoundException(),
            ("GET", [_, _, "status"]) => Data(new JsonObject
            {
                ["cpuinfo"] = new JsonObject { ["sockets"] = 2, ["cores"] = 8 },
                ["pveversion"] = "pve-manager/7.4-3",
                ["kversion"] = "Linux 5.15.102-1-pve"
            }),
            ("GET", [_, _, "network"]) => Data(new JsonArray(
                new JsonObject { ["iface"] = "vmbr0", ["type"] = "bridge", ["active"] = 1, ["address"] = _address },
                new JsonObject { ["iface"] = "vmbr1", ["type"] = "bridge", ["active"] = 1 },
                new JsonObject { ["iface"] = "eno1", ["type"] = "eth", ["active"] = 1 })),
            ("GET", [_, _, "storage"]) => Data(new JsonArray(_storages.Select(storage => (JsonNode)new JsonObject
            {
                ["storage"] = storage.Key,
                ["type"] = storage.Key == "local" ? "dir" : "lvmthin",
                ["avail"] = storage.Value
            }).ToArray())),
            ("GET", [_, _, "tasks", var upid, "status"]) => Data(new JsonObject
            {
                ["status"] = "stopped",
                ["exitstatus"] = _tasks.TryGetValue(upid, out var exitStatus) ? exitStatus : throw new KeyNotFoundException()
            }),
            ("GET", [_, _, "qemu"]) => Data(new JsonArray(_machines.Values.Select(machine => (JsonNode)Status(machine)).ToArray())),
            ("POST", [_, _, "qemu"]) => RunTask("qmcreate", () => Create(query)),
            ("GET", [_, _, "qemu", _, "config"]) => Data(GetMachine(vmId).Config.DeepClone()),
            ("POST", [_, _, "qemu", _, "config"]) => RunTask("qmconfig", () => Configure(GetMachine(vmId), query)),
            ("GET", [_, _, "qemu", _, "status", "current"]) => Data(Status(GetMachine(vmId))),
            ("POST", [_, _, "qemu", _, "status", var action]) => RunTask("qm" + action, () => ChangeState(GetMachine(vmId), action)),
            ("POST", [_, _, "qemu", _, "agent"]) when query["command"] == "network-get-interfaces" => GetMachine(vmId).QmpStatus == "running"
                ? Data(new JsonObject { ["result"] = new JsonArray(Interface("lo", "127.0.0.1"), Interface("eth0", _guestIp)) })
                : throw new InvalidOperationException("QEMU guest agent is not running"),
            ("DELETE", [_, _, "qemu", _]) => RunTask("qmdestroy", () =>
            {
                if (GetMachine(vmId).Status != "stopped")
                {
                    throw new InvalidOperationException($"VM {vmId} is running - destroy failed");
                }

                // Unlike Proxmox VE, which frees a machine's disks when it is destroyed, the space
                // taken in Create is not given back to the storage.
                _machines.Remove(vmId);
                if (_volumes != null)
                {
                    File.Delete(Path.Combine(_volumes, $"vm-{vmId}-disk-0"));
                }
            }),
            _ => throw new KeyNotFoundException()
        };
    }

    /// <summary>
    /// The disk asked for as "storage:size" is allocated as the volume "vm-ID-disk-0" of that storage.
    /// </summary>
    private void Create(NameValueCollection query)
    {
        var id = int.Parse(query["vmid"]!);
        if (_machines.ContainsKey(id))
        {
            throw new InvalidOperationException($"VM {id} already exists");
        }

        var config = new JsonObject { ["smbios1"] = $"uuid={Guid.NewGuid()}" };
        foreach (var key in query.AllKeys.Where(key => key != "vmid"))
        {
            config[key!] = query[key];
        }

        var disk = ((string?)config["virtio0"] ?? "").Split(',');
        var storageAndSize = disk[0].Split(':');
        if (storageAndSize.Length == 2 && _storages.ContainsKey(storageAndSize[0]) && long.TryParse(storageAndSize[1], out var sizeGb))
        {
            _storages[storageAndSize[0]] -= sizeGb << 30;
            config["virtio0"] = string.Join(",", new[] { $"{storageAndSize[0]}:vm-{id}-disk-0", $"size={sizeGb}G" }.Concat(disk.Skip(1)));
            if (_volumes != null && storageAndSize[0] != "local")
            {
                var volume = Path.Combine(_volumes, $"vm-{id}-disk-0");
                using (var file = new FileStream(volume, FileMode.CreateNew))
                {
                    file.SetLength(sizeGb << 30);
                }

                File.SetUnixFileMode(volume, (UnixFileMode)0b110_110_110);
            }
        }

        _machines[id] = new Machine { Id = id, Config = config };
    }

    private static void Configure(Machine machine, NameValueCollection query)
    {
        foreach (var key in query.AllKeys.Where(key => key != "delete"))
        {
            // Every key is stored as given, without the check against the machine schema that
            // Proxmox VE makes.
            machine.Config[key!] = query[key];
        }

        foreach (var key in (query["delete"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            machine.Config.Remove(key);
        }
    }

    /// <summary>
    /// Only start, shutdown, stop and suspend are known; actions Proxmox VE also offers, such as
    /// resume or reboot, end in a failed task here, and shutdown stops at once instead of asking
    /// the guest.
    /// </summary>
    private static void ChangeState(Machine machine, string action)
    {
        (machine.Status, machine.QmpStatus) = action switch
        {
            "start" => ("running", "running"),
            "shutdown" or "stop" => ("stopped", "stopped"),
            "suspend" when machine.Status == "running" => ("running", "paused"),
            _ => throw new InvalidOperationException($"Cannot {action} VM {machine.Id} ({machine.QmpStatus})")
        };
    }

    /// <summary>
    /// The work is done at once; the task keeps its exit status ("OK" or the error).
    /// </summary>
    private IResult RunTask(string type, Action work)
    {
        var upid = $"UPID:{_node}:{_tasks.Count + 1:X8}:{type}:root@pam:";
        try
        {
            work();
            _tasks[upid] = "OK";
        }
        catch (InvalidOperationException error)
        {
            _tasks[upid] = error.Message;
        }

        return Data(upid);
    }

    private Machine GetMachine(int id) => _machines.GetValueOrDefault(id) ?? throw new KeyNotFoundException();

    private static JsonObject Status(Machine machine) => new()
    {
        ["vmid"] = machine.Id,
        ["name"] = machine.Config["name"]?.DeepClone(),
        ["status"] = machine.Status,
        ["qmpstatus"] = machine.QmpStatus
    };

    private static JsonObject Interface(string name, string address) => new()
    {
        ["name"] = name,
        ["ip-addresses"] = new JsonArray(new JsonObject { ["ip-address"] = address, ["ip-address-type"] = "ipv4" })
    };

    private static IResult Data(JsonNode? data) => StandInHost.Json(new JsonObject { ["data"] = data });
}
