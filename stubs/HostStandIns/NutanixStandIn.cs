// Stands in for a Nutanix cluster's Prism Element API (/api/nutanix/) as Daldario.Viis.Hypervisors.Nutanix's and Daldario.Virtualization.Nutanix's clients call
// it, with basic authentication: v3 versions (X-NTNX-ENV "pe") and clusters/list; v2.0 clusters, hosts,
// networks, storage containers, VMs (paged by offset/length or page) with their NICs, power state,
// disk attach and delete, images, tasks; v0.8 image data upload into a storage container. All kept in
// memory; the changing calls answer with a task, done when it is answered. A VM that is on reports the
// guest address on its first NIC; "db-01" runs from the start. Settings: nutanix:user,
// nutanix:password, nutanix:guestIp (the address, "192.0.2.30").
using System.Text.Json.Nodes;

namespace HostStandIns;

public class NutanixStandIn : IStandIn
{
    private const string ClusterUuid = "00061d1c-c1a2-4d30-0000-00000000c1u5", HostUuid = "5b4e8c1a-host-4f2b-9d51-000000000001";

    private sealed class Vm
    {
        public required string Uuid { get; init; }
        public required JsonObject Spec { get; init; }
        public string PowerState { get; set; } = "off";
        public List<(string Network, string Mac)> Nics { get; } = new();
        public List<string> Disks { get; } = new();
    }

    private readonly object _lock = new();
    private readonly Dictionary<string, Vm> _vms = new();
    private readonly Dictionary<string, JsonObject> _images = new();
    private readonly Dictionary<string, JsonObject> _tasks = new();
    private int _lastMac;
    private string _credentials = "", _guestIp = "192.0.2.30";

    private static readonly (string Uuid, string Name, string? Address)[] Networks =
    {
        ("a1e0c6f2-0000-4c3b-8d3e-00000000ne71", "vlan0", "10.1.0.0"),
        ("a1e0c6f2-0000-4c3b-8d3e-00000000ne72", "backup", null)
    };

    private static readonly (string Uuid, string Name)[] Containers =
    {
        ("c0a1b2c3-0000-4000-8000-00000000d151", "default-container"), ("c0a1b2c3-0000-4000-8000-00000000d152", "images")
    };

    public string Name => "nutanix";

    public void Map(WebApplication app)
    {
        _credentials = StandInHost.BasicAuthorization(app, Name);
        _guestIp = app.Configuration["nutanix:guestIp"] ?? _guestIp;
        var running = CreateVm(new JsonObject { ["name"] = "db-01", ["description"] = "database", ["memory_mb"] = 2048,
            ["vm_nics"] = new JsonArray(new JsonObject { ["network_uuid"] = Networks[0].Uuid }) });
        running.PowerState = "on";

        app.Map("/api/nutanix/{version}/{**path}", async (string version, string? path, HttpContext context) =>
        {
            var body = context.Request.ContentType?.StartsWith("application/json") == true
                ? await JsonNode.ParseAsync(context.Request.Body) as JsonObject
                : null;
            if (context.Request.ContentType == "application/octet-stream")
            {
                // Image data arrives as an octet stream and is read to the end and dropped. Unlike
                // a real cluster, nothing keeps the bytes, so an upload only gives the image a new
                // disk id.
                await context.Request.Body.CopyToAsync(Stream.Null);
            }

            lock (_lock)
            {
                if (context.Request.Headers.Authorization.ToString() != _credentials)
                {
                    return Results.StatusCode(StatusCodes.Status401Unauthorized);
                }

                try
                {
                    return Handle(context, version, (path ?? "").Split('/'), body ?? new JsonObject());
                }
                catch (ApiError error)
                {
                    return StandInHost.Json(new JsonObject { ["message"] = error.Message }, error.Status);
                }
            }
        });
    }

    private IResult Handle(HttpContext context, string version, string[] path, JsonObject body)
    {
        var query = context.Request.Query;
        var method = context.Request.Method;
        var route = $"{method} {version}/{string.Join('/', path.Select((segment, i) => i % 2 == 1 && segment is not ("list" or "attach") ? "*" : segment))}";
        var id = path.Length > 1 ? path[1] : "";
        if (route == "GET v3/versions")
        {
            context.Response.Headers["X-NTNX-ENV"] = "pe";
        }

        JsonNode? result = route switch
        {
            "GET v3/versions" => new JsonObject { ["versions"] = new JsonArray("v3.1") },
            "POST v3/clusters/list" => new JsonObject
            {
                ["entities"] = new JsonArray(new JsonObject
                {
                    ["metadata"] = new JsonObject { ["kind"] = "cluster", ["uuid"] = ClusterUuid },
                    ["status"] = new JsonObject
                    {
                        ["name"] = "cluster-1",
                        ["resources"] = new JsonObject { ["network"] = new JsonObject { ["external_ip"] = "127.0.0.1" }, ["config"] = new JsonObject { ["build"] = new JsonObject { ["version"] = "6.5" } } }
                    }
                }),
                ["metadata"] = new JsonObject { ["total_matches"] = 1 }
            },
            "GET v2.0/clusters" => Page(new JsonNode[] { new JsonObject { ["uuid"] = ClusterUuid, ["name"] = "cluster-1", ["version"] = "6.5" } }, query),
            "GET v2.0/hosts" => Page(new JsonNode[]
            {
                new JsonObject
                {
                    // Memory use here is a fixed 50,000 ppm for each VM that is on, so two running
                    // VMs read 100,000, rather than a figure measured on a real host. Cores,
                    // sockets and the 64 GiB capacity are fixed as well.
                    ["uuid"] = HostUuid, ["name"] = "ahv-1", ["cluster_uuid"] = ClusterUuid, ["hypervisor_address"] = "127.0.0.1",
                    ["num_cpu_cores"] = 16, ["num_cpu_sockets"] = 2, ["host_in_maintenance_mode"] = false,
                    ["memory_capacity_in_bytes"] = 64L << 30,
                    ["stats"] = new JsonObject { ["hypervisor_memory_usage_ppm"] = _vms.Values.Count(vm => vm.PowerState == "on") * 50_000 }
                }
            }, query),
            "GET v2.0/networks" => Page(Networks.Select(network => (JsonNode)new JsonObject
            {
                ["uuid"] = network.Uuid, ["name"] = network.Name,
                ["ip_config"] = new JsonObject { ["network_address"] = network.Address, ["pool"] = new JsonArray(new JsonObject()) }
            }).ToArray(), query),
            "GET v2.0/storage_containers" => Page(Containers.Select(container => (JsonNode)new JsonObject
            {
                // Free space is a fixed 2 TiB (2L << 40) per container that attached disks and
                // uploads never lower, unlike a real cluster, whose figure follows actual use.
                ["storage_container_uuid"] = container.Uuid, ["name"] = container.Name, ["cluster_uuid"] = ClusterUuid,
                ["usage_stats"] = new JsonObject { ["storage.user_unreserved_free_bytes"] = 2L << 40 }
            }).ToArray(), query),
            "GET v2.0/vms" => Page(_vms.Values.Select(vm => (JsonNode)VmBody(vm, query["include_vm_nic_config"] == "True")).ToArray(), query),
            "GET v2.0/vms/*" => VmBody(GetVm(id), query["include_vm_nic_config"] == "True"),
            "POST v2.0/vms" => Task(CreateVm(body).Uuid, "vm"),
            "DELETE v2.0/vms/*" => _vms.Remove(id) ? Task(id, "vm") : throw new ApiError(404, "no such vm"),
            "GET v2.0/vms/*/nics" => Page(Nics(GetVm(id)).ToArray<JsonNode>(), query),
            "POST v2.0/vms/*/nics" => AddNics(GetVm(id), body["spec_list"]!.AsArray()),
            "DELETE v2.0/vms/*/nics/*" => GetVm(id).Nics.RemoveAll(nic => nic.Mac == path[3]) > 0 ? Task(id, "vm") : throw new ApiError(404, "no such nic"),
            "POST v2.0/vms/*/disks/attach" => AttachDisks(GetVm(id), body["vm_disks"]!.AsArray()),
            "POST v2.0/vms/*/set_power_state" => SetPowerState(GetVm(id), (string)body["transition"]!),
            "POST v2.0/images" => CreateImage((string)body["name"]!),
            "GET v2.0/images/*" => GetImage(id).DeepClone(),
            "DELETE v2.0/images/*" => _images.Remove(id) ? Task(id, "image") : throw new ApiError(404, "no such image"),
            "PUT v0.8/images/*/upload" => Upload(GetImage(id), context.Request.Headers["X-Nutanix-Destination-Container"].ToString()),
            "GET v2.0/tasks/*" => _tasks.GetValueOrDefault(id)?.DeepClone() ?? throw new ApiError(404, "no such task"),
            "POST v2.0/tasks/*/cancel" => _tasks.ContainsKey(id) ? new JsonObject() : throw new ApiError(404, "no such task"),
            _ => null
        };
        return result == null ? Results.NotFound() : StandInHost.Json(result);
    }

    /// <summary>
    /// One page of a v2.0 list, by offset and length or by 1-based page number.
    /// </summary>
    private static JsonObject Page(JsonNode[] entities, IQueryCollection query)
    {
        var length = int.TryParse(query["length"], out var count) ? count : 100;
        var offset = int.TryParse(query["offset"], out var start) ? start : int.TryParse(query["page"], out var page) ? (page - 1) * length : 0;
        return new JsonObject
        {
            ["entities"] = new JsonArray(entities.Skip(offset).Take(length).ToArray<JsonNode?>()),
            ["metadata"] = new JsonObject { ["grand_total_entities"] = entities.Length }
        };
    }

    private Vm GetVm(string uuid) => _vms.GetValueOrDefault(uuid) ?? throw new ApiError(404, "no such vm");

    private JsonObject GetImage(string uuid) => _images.GetValueOrDefault(uuid) ?? throw new ApiError(404, "no such image");

    private IEnumerable<JsonObject> Nics(Vm vm) => vm.Nics.Select((nic, i) => new JsonObject
    {
        ["network_uuid"] = nic.Network, ["mac_address"] = nic.Mac, ["ip_address"] = vm.PowerState == "on" && i == 0 ? _guestIp : null
    });

    private JsonObject VmBody(Vm vm, bool withNics)
    {
        var body = new JsonObject
        {
            ["uuid"] = vm.Uuid, ["name"] = vm.Spec["name"]?.DeepClone(), ["description"] = vm.Spec["description"]?.DeepClone(),
            ["memory_mb"] = vm.Spec["memory_mb"]?.DeepClone(), ["power_state"] = vm.PowerState,
            ["host_uuid"] = vm.Spec["affinity"]?["host_uuids"]?[0]?.DeepClone() ?? HostUuid
        };
        if (withNics)
        {
            body["vm_nics"] = new JsonArray(Nics(vm).ToArray<JsonNode?>());
        }

        return body;
    }

    /// <summary>
    /// A finished task naming the entity it made or changed.
    /// </summary>
    private JsonObject Task(string entityId, string entityType)
    {
        var uuid = Guid.NewGuid().ToString();
        _tasks[uuid] = new JsonObject
        {
            ["uuid"] = uuid, ["operation_type"] = entityType, ["progress_status"] = "Succeeded", ["percentage_complete"] = 100,
            ["entity_list"] = new JsonArray(new JsonObject { ["entity_id"] = entityId, ["entity_type"] = entityType })
        };
        return new JsonObject { ["task_uuid"] = uuid };
    }

    private Vm CreateVm(JsonObject spec)
    {
        var vm = new Vm { Uuid = Guid.NewGuid().ToString(), Spec = (JsonObject)spec.DeepClone() };
        if (vm.Spec["affinity"]?["host_uuids"]?[0] is { } host && (string)host! != HostUuid)
        {
            throw new ApiError(400, "no such host");
        }

        AddNics(vm, spec["vm_nics"]?.AsArray() ?? new JsonArray());
        _vms[vm.Uuid] = vm;
        return vm;
    }

    private JsonObject AddNics(Vm vm, JsonArray nics)
    {
        foreach (var nic in nics)
        {
            var network = (string)nic!["network_uuid"]!;
            if (Networks.All(known => known.Uuid != network))
            {
                throw new ApiError(400, "no such network");
            }

            vm.Nics.Add((network, (string?)nic["mac_address"] ?? $"50:6b:8d:00:00:{++_lastMac:x2}"));
        }

        return Task(vm.Uuid, "vm");
    }

    /// <summary>
    /// Each disk is a clone of an image's disk placed in a container.
    /// </summary>
    private JsonObject AttachDisks(Vm vm, JsonArray disks)
    {
        foreach (var disk in disks)
        {
            var source = (string?)disk!["vm_disk_clone"]?["disk_address"]?["vmdisk_uuid"];
            if (_images.Values.All(image => (string?)image["vm_disk_id"] != source) ||
                Containers.All(container => container.Uuid != (string?)disk["vm_disk_clone"]!["storage_container_uuid"]))
            {
                throw new ApiError(400, "no such disk or container");
            }

            // Only the source image's disk id is kept, and VmBody never lists disks. A real attach
            // makes a new disk with an id of its own.
            vm.Disks.Add(source!);
        }

        return Task(vm.Uuid, "vm");
    }

    private JsonObject SetPowerState(Vm vm, string transition)
    {
        vm.PowerState = transition switch
        {
            "ON" => "on",
            "OFF" or "ACPI_SHUTDOWN" => "off",
            "PAUSE" => "paused",
            "RESUME" => "on",
            _ => throw new ApiError(400, "unknown transition")
        };
        return Task(vm.Uuid, "vm");
    }

    private JsonObject CreateImage(string name)
    {
        var uuid = Guid.NewGuid().ToString();
        _images[uuid] = new JsonObject { ["uuid"] = uuid, ["name"] = name, ["vm_disk_id"] = null };
        return Task(uuid, "image");
    }

    /// <summary>
    /// The image gets its disk once its data is in a known container.
    /// </summary>
    private static JsonObject Upload(JsonObject image, string container)
    {
        if (Containers.All(known => known.Uuid != container))
        {
            throw new ApiError(400, "no such container");
        }

        image["vm_disk_id"] = Guid.NewGuid().ToString();
        return new JsonObject();
    }
}
