// Stands in for a FusionCompute management server (/service/) as Daldario.Viis.Hypervisors.FusionCompute's and Daldario.Virtualization.Huawei's clients call it: POST
// session with X-Auth-User and X-Auth-Key (lower-case hex SHA-256 of the password; the token comes back
// in X-Auth-Token, and any other call without it answers error 10000002), versions, sites, and per
// site hosts (with statistics), VMs (by host scope), datastores, distributed switches and their port
// groups; VM import with a server lease whose image is POSTed (chunked) to a plain-http upload address
// of its own, lease progress and completion; VM start, stop, reboot, hibernate, tools mount and
// unmount, NIC add and delete, VM delete; tasks and their cancel. All kept in memory; the import task
// runs until its lease is completed, other tasks are done at once. A running VM reports the guest
// address on its first NIC; "app-01" runs from the start. Settings: fc:user, fc:password, fc:guestIp
// (the address, "192.0.2.40").
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace HostStandIns;

public class FusionComputeStandIn : IStandIn
{
    private const string Site = "urn:sites:1", Host = "urn:sites:1:hosts:1", DvSwitch = "urn:sites:1:dvswitchs:1";

    private static readonly string[] PortGroups = { "urn:sites:1:dvswitchs:1:portgroups:1", "urn:sites:1:dvswitchs:1:portgroups:2" };

    private sealed class Vm
    {
        public required string Id { get; init; }
        public required string Name { get; init; }
        public string Uuid { get; } = Guid.NewGuid().ToString();
        public string Description { get; init; } = "";
        public string Status { get; set; } = "stopped";
        public string ToolInstallStatus { get; set; } = "empty";
        public List<(string Urn, string PortGroup, string Mac)> Nics { get; } = new();
    }

    private sealed record Lease(string Id, Vm Vm, string TaskId)
    {
        public bool Uploaded { get; set; }

        public int Percent { get; set; }
    }

    private readonly object _lock = new();
    private readonly HashSet<string> _tokens = new();
    private readonly Dictionary<string, Vm> _vms = new();
    private readonly Dictionary<string, Lease> _leases = new();
    private readonly Dictionary<string, string> _tasks = new();
    private int _lastId;
    private string _user = "", _passwordHash = "", _guestIp = "192.0.2.40", _uploadAddress = "";

    public string Name => "fc";

    public void Map(WebApplication app)
    {
        (_user, var password) = StandInHost.Credentials(app, Name);
        _passwordHash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        _guestIp = app.Configuration["fc:guestIp"] ?? _guestIp;
        var running = NewVm("app-01", "application server", new[] { PortGroups[0] });
        running.Status = "running";
        StartUploadServer(app);

        app.Map("/service/{**path}", async (string? path, HttpContext context) =>
        {
            var body = context.Request.ContentLength > 0 ? await JsonNode.ParseAsync(context.Request.Body) as JsonObject : null;
            lock (_lock)
            {
                try
                {
                    return Handle(context, (path ?? "").Split('/'), body ?? new JsonObject());
                }
                catch (ApiError error)
                {
                    var reply = new JsonObject { ["errorCode"] = error.Code, ["errorDes"] = error.Message };
                    return StandInHost.Json(reply, error.Status);
                }
            }
        });
    }

    /// <summary>
    /// The server lease's image goes to an address of its own, as on a real host.
    /// </summary>
    private void StartUploadServer(WebApplication app)
    {
        var upload = StandInHost.Serve(0, null, [], server => server.MapPost("/upload/{leaseId}", async (string leaseId, HttpContext context) =>
        {
            // The image is read and thrown away, and only the lease's Uploaded flag records it; a
            // real host keeps the uploaded image for the imported VM.
            await context.Request.Body.CopyToAsync(Stream.Null);
            lock (_lock)
            {
                return _leases.TryGetValue(leaseId, out var lease) && (lease.Uploaded = true) ? Results.Ok() : Results.NotFound();
            }
        }));
        _uploadAddress = StandInHost.Address(upload);
        app.Lifetime.ApplicationStopping.Register(() => upload.DisposeAsync().AsTask().Wait());
    }

    private IResult Handle(HttpContext context, string[] path, JsonObject body)
    {
        var request = context.Request;
        if (request.Method == "POST" && path is ["session"])
        {
            if (request.Headers["X-Auth-User"] != _user || request.Headers["X-Auth-Key"] != _passwordHash)
            {
                throw new ApiError(401, "10100103", "invalid user name or password");
            }

            var newToken = Guid.NewGuid().ToString("N");
            _tokens.Add(newToken);
            context.Response.Headers["X-Auth-Token"] = newToken;
            return StandInHost.Json(new JsonObject());
        }

        if (!_tokens.Contains(request.Headers["X-Auth-Token"].ToString()))
        {
            throw new ApiError(401, "10000002", "not logged in");
        }

        // "sites/1/vms/i-3/action/start" reads "POST sites/*/vms/*/action/start".
        var route = $"{request.Method} {string.Join('/', path.Select((segment, i) => i % 2 == 1 && segment != "action" && path[i - 1] != "action" ? "*" : segment))}";
        var id = path.Length > 3 ? path[3] : "";
        JsonNode? result = route switch
        {
            "GET versions" => new JsonObject { ["versions"] = new JsonArray(new JsonObject { ["version"] = "v6.3" }, new JsonObject { ["version"] = "v8.0" }) },
            "GET sites" => List("sites", new JsonObject { ["urn"] = Site, ["name"] = "site-1", ["status"] = "normal" }),
            "GET sites/*/hosts" => List("hosts", HostBody()),
            "GET sites/*/hosts/*" => HostBody(),
            "GET sites/*/hosts/*/computeResourceStatics" => new JsonObject
            {
                ["memResource"] = new JsonObject { ["totalSizeMB"] = 65536, ["realtimeUsedSizeMB"] = 4096 * _vms.Values.Count(vm => vm.Status == "running") }
            },
            "GET sites/*/vms" => List("vms", _vms.Values.Select(VmBody).ToArray<JsonNode>()),
            "GET sites/*/vms/*" => VmBody(GetVm(id)),
            "DELETE sites/*/vms/*" => _vms.Remove(id) ? NewTask() : throw new ApiError(404, "10300001", "no such vm"),
            "POST sites/*/vms/action/import" => Import(body),
            "POST sites/*/vms/*/action/start" => SetStatus(GetVm(id), "stopped", "running"),
            "POST sites/*/vms/*/action/stop" => SetStatus(GetVm(id), "running", "stopped"),
            "POST sites/*/vms/*/action/reboot" => SetStatus(GetVm(id), "running", "running"),
            "POST sites/*/vms/*/action/hibernate" => SetStatus(GetVm(id), "running", "hibernated"),
            "POST sites/*/vms/*/action/installtools" => SetTools(GetVm(id), "empty", "mounted", "10300038"),
            "POST sites/*/vms/*/action/uninstalltools" => SetTools(GetVm(id), "mounted", "empty", "10300039"),
            "POST sites/*/vms/*/virtualNics" => AddNic(GetVm(id), (string)body["portGroupUrn"]!),
            "DELETE sites/*/vms/*/virtualNics/*" => GetVm(id).Nics.RemoveAll(nic => nic.Urn.EndsWith(":" + path[5])) > 0
                ? NewTask() : throw new ApiError(404, "10300002", "no such nic"),
            "GET sites/*/datastores" => List("datastores", new JsonObject { ["urn"] = "urn:sites:1:datastores:1", ["name"] = "datastore-1", ["freeSizeGB"] = 500 }),
            "GET sites/*/dvswitchs" => List("dvSwitchs", new JsonObject { ["urn"] = DvSwitch }),
            "GET sites/*/dvswitchs/*/portgroups" => List("portGroups", PortGroups.Select(PortGroupBody).ToArray<JsonNode>()),
            "GET sites/*/dvswitchs/*/portgroups/*" => PortGroupBody(PortGroups.FirstOrDefault(urn => urn.EndsWith(":" + path[5])) ?? throw new ApiError(404, "10400001", "no such port group")),
            "GET sites/*/tasks/*" => _tasks.TryGetValue(id, out var status)
                ? new JsonObject { ["urn"] = $"{Site}:tasks:{id}", ["status"] = status, ["progress"] = status == "success" ? 100 : 50 }
                : throw new ApiError(404, "10800001", "no such task"),
            "POST sites/*/tasks/*/cancel" => CancelTask(id),
            "GET sites/*/serverlease/*" => LeaseBody(GetLease(id)),
            "PUT sites/*/serverlease/*" => SetProgress(GetLease(id), (int)body["percent"]!),
            "POST sites/*/serverlease/*/action/complete" => Complete(GetLease(id)),
            _ => null
        };
        return result == null ? Results.NotFound() : StandInHost.Json(result);
    }

    private static JsonObject List(string name, params JsonNode[] items) => new()
    {
        ["total"] = items.Length, [name] = new JsonArray(items.ToArray<JsonNode?>())
    };

    /// <summary>
    /// The host's uuid, address and CPU counts are fixed values here, while a real host reports its
    /// own.
    /// </summary>
    private JsonObject HostBody() => new()
    {
        ["urn"] = Host, ["uuid"] = "8b7c2e51-9f3d-4a6e-b1c0-000000000001", ["name"] = "cna-1", ["ip"] = "127.0.0.1", ["status"] = "normal",
        ["isMaintaining"] = false, ["physicalCpuQuantity"] = 2, ["cpuRealCores"] = 16,
        ["computeResourceStatics"] = "/service/sites/1/hosts/1/computeResourceStatics"
    };

    private static JsonObject PortGroupBody(string urn) => new() { ["urn"] = urn, ["name"] = urn.EndsWith('1') ? "management" : "storage" };

    private Vm GetVm(string id) => _vms.GetValueOrDefault(id) ?? throw new ApiError(404, "10300001", "no such vm");

    private Lease GetLease(string id) => _leases.GetValueOrDefault(id) ?? throw new ApiError(404, "10300003", "no such server lease");

    private JsonObject VmBody(Vm vm) => new()
    {
        ["urn"] = $"{Site}:vms:{vm.Id}", ["uuid"] = vm.Uuid, ["name"] = vm.Name,
        ["description"] = vm.Description, ["status"] = vm.Status, ["isTemplate"] = false, ["toolInstallStatus"] = vm.ToolInstallStatus,
        ["toolsVersion"] = vm.Status == "running" ? "2.5.0" : "",
        ["vmConfig"] = new JsonObject
        {
            ["nics"] = new JsonArray(vm.Nics.Select((nic, i) => (JsonNode?)new JsonObject
            {
                ["urn"] = nic.Urn, ["portGroupUrn"] = nic.PortGroup, ["mac"] = nic.Mac,
                ["ip"] = vm.Status == "running" && i == 0 ? _guestIp : "0.0.0.0"
            }).ToArray())
        }
    };

    private Vm NewVm(string name, string description, IEnumerable<string> portGroups)
    {
        var vm = new Vm { Id = $"i-{++_lastId:d8}", Name = name, Description = description };
        foreach (var portGroup in portGroups)
        {
            AddNic(vm, portGroup);
        }

        _vms[vm.Id] = vm;
        return vm;
    }

    private JsonObject NewTask(string status = "success")
    {
        var id = (++_lastId).ToString();
        _tasks[id] = status;
        return new JsonObject { ["taskUrn"] = $"{Site}:tasks:{id}", ["taskUri"] = $"/service/sites/1/tasks/{id}" };
    }

    private JsonObject SetStatus(Vm vm, string from, string to)
    {
        if (vm.Status != from)
        {
            throw new ApiError(400, "10300044", $"the vm is {vm.Status}");
        }

        vm.Status = to;
        return NewTask();
    }

    private JsonObject SetTools(Vm vm, string from, string to, string alreadyCode)
    {
        if (vm.ToolInstallStatus != from)
        {
            throw new ApiError(400, alreadyCode, $"tools are {vm.ToolInstallStatus}");
        }

        vm.ToolInstallStatus = to;
        return NewTask();
    }

    private JsonObject AddNic(Vm vm, string portGroup)
    {
        if (!PortGroups.Contains(portGroup))
        {
            throw new ApiError(404, "10400001", "no such port group");
        }

        var number = ++_lastId;
        vm.Nics.Add(($"{Site}:vms:{vm.Id}:nics:{number}", portGroup, $"28:6e:d4:00:00:{number:x2}"));
        var reply = NewTask();
        reply["urn"] = $"{Site}:vms:{vm.Id}:nics:{number}";
        return reply;
    }

    /// <summary>
    /// The VM exists once its lease is completed; until then the import task runs.
    /// </summary>
    private JsonObject Import(JsonObject body)
    {
        var portGroups = body["vmConfig"]?["nics"]?.AsArray().Select(nic => (string)nic!["portGroupUrn"]!).ToArray() ?? [];
        if ((string?)body["location"] != Host || body["vmConfig"]?["disks"]?[0]?["datastoreUrn"]?.ToString() != "urn:sites:1:datastores:1")
        {
            throw new ApiError(400, "10300010", "unknown host or datastore");
        }

        var vm = NewVm((string)body["name"]!, (string?)body["description"] ?? "", portGroups);
        _vms.Remove(vm.Id);
        var task = NewTask("running");
        var lease = new Lease((++_lastId).ToString(), vm, task["taskUrn"]!.ToString().Split(':')[^1]);
        _leases[lease.Id] = lease;
        task["urn"] = $"{Site}:vms:{vm.Id}";
        task["serverLeaseUrn"] = $"{Site}:serverlease:{lease.Id}";
        return task;
    }

    private JsonObject LeaseBody(Lease lease) => new()
    {
        ["state"] = "ready", ["percent"] = lease.Percent, ["serverLeaseInfos"] = new JsonArray(new JsonObject { ["url"] = $"{_uploadAddress}/upload/{lease.Id}" })
    };

    private JsonObject CancelTask(string id)
    {
        if (_tasks.GetValueOrDefault(id) != "running")
        {
            throw new ApiError(400, "10800002", "the task is not running");
        }

        _tasks[id] = "cancelled";
        return new JsonObject();
    }

    private static JsonObject SetProgress(Lease lease, int percent)
    {
        lease.Percent = percent;
        return new JsonObject();
    }

    private JsonObject Complete(Lease lease)
    {
        if (!lease.Uploaded)
        {
            throw new ApiError(400, "10300020", "no image was uploaded");
        }

        _leases.Remove(lease.Id);
        _vms[lease.Vm.Id] = lease.Vm;
        _tasks[lease.TaskId] = "success";
        return new JsonObject();
    }
}
