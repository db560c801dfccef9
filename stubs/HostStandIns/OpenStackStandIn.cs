// Stands in for an OpenStack cloud as OpenstackClient's clients call it, over plain http on 127.0.0.1: Keystone v3
// on the given port (version discovery, password and token logins with X-Subject-Token, token check
// and revoke, the user's projects, domains) and Nova v2.1, Glance v2, Neutron v2.0 and Cinder v3 each
// on a port of its own that the token's catalog names (version discovery at "/", servers with their
// actions and interfaces, flavors, limits, server groups, zones, hypervisors; images and their data;
// networks, security groups, ports; volume types, volumes), all kept in memory. A new server builds
// until it is next read; a new volume is creating until read; "web-01" runs from the start. Settings:
// openstack:user, openstack:password (domain "Default", one project "svm-project"), openstack:guestIp
// (the address a port gets when none is asked for, "192.0.2.10").
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace HostStandIns;

public class OpenStackStandIn : IStandIn
{
    private const string DomainId = "default", ProjectId = "0e3c1f4b5a6d47e8", NovaZone = "nova";

    private static readonly string[] Services = { "identity", "compute", "image", "network", "volumev3" };

    private static readonly HashSet<string> Words = new() { "tokens", "projects", "detail", "action", "os-interface", "file" };

    private sealed record Token(string? ProjectId, DateTime IssuedAt);

    private sealed class Server
    {
        public required string Id { get; init; }
        public required JsonObject Request { get; init; }
        public string Status { get; set; } = "BUILD";
        public List<string> PortIds { get; } = new();
        public List<string> VolumeIds { get; } = new();
    }

    private readonly object _lock = new();
    private readonly Dictionary<string, Token> _tokens = new();
    private readonly Dictionary<string, Server> _servers = new();
    private readonly Dictionary<string, JsonObject> _ports = new();
    private readonly Dictionary<string, JsonObject> _images = new();
    private readonly Dictionary<string, JsonObject> _volumes = new();
    private readonly List<string> _groupMembers = new();
    private int _lastMac;
    private string _user = "", _password = "", _guestIp = "192.0.2.10";
    private IServerAddressesFeature _addresses = null!;

    public string Name => "openstack";

    public void Map(WebApplication app)
    {
        (_user, _password) = StandInHost.Credentials(app, Name);
        _guestIp = app.Configuration["openstack:guestIp"] ?? _guestIp;
        // One machine runs from the start.
        var portId = (string)CreatePort(new JsonObject { ["network_id"] = "net-private", ["fixed_ips"] = new JsonArray(new JsonObject { ["ip_address"] = "10.0.0.5" }) })["port"]!["id"]!;
        var serverId = (string)CreateServer(new JsonObject { ["name"] = "web-01", ["networks"] = new JsonArray(new JsonObject { ["port"] = portId }) }, null)["server"]!["id"]!;
        _servers[serverId].Status = "ACTIVE";
        // Keystone keeps the given address; every other service listens on a further free port.
        var keystoneUrl = app.Configuration["urls"] ?? throw new InvalidOperationException("the OpenStack stand-in runs on http");
        _addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!;
        app.Urls.Add(keystoneUrl);
        for (var i = 1; i < Services.Length; i++)
        {
            app.Urls.Add("http://127.0.0.1:0");
        }

        app.Map("/{**path}", async (HttpContext context) =>
        {
            var body = context.Request.ContentLength > 0 && context.Request.ContentType?.StartsWith("application/json") == true
                ? await JsonNode.ParseAsync(context.Request.Body) as JsonObject
                : null;
            if (context.Request.ContentType == "application/octet-stream")
            {
                // Image file data is read and dropped. Unlike Glance, nothing stores it, and the
                // upload only marks the image active.
                await context.Request.Body.CopyToAsync(Stream.Null);
            }

            lock (_lock)
            {
                try
                {
                    return Handle(context, body ?? new JsonObject());
                }
                catch (ApiError error)
                {
                    return StandInHost.Json(new JsonObject { ["error"] = error.Message }, error.Status);
                }
            }
        });
    }

    private string Url(int service) => _addresses.Addresses.ElementAt(service);

    private IResult Handle(HttpContext context, JsonObject body)
    {
        var request = context.Request;
        var service = _addresses.Addresses.Select(address => new Uri(address).Port).ToList().IndexOf(context.Connection.LocalPort);
        var path = request.Path.Value!.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Cinder paths carry the project after the version; ids in a path read as "*". The client keeps
        // only the address of a catalog URL (scheme, host, port), so each service has a port of its own.
        var rest = path.Skip(service == 4 ? 2 : 1).ToArray();
        var route = $"{request.Method} {string.Join('/', rest.Select((segment, i) => i % 2 == 1 && !Words.Contains(segment) ? "*" : segment))}";
        var id = rest.Length > 1 ? rest[1] : null;
        if (path.Length == 0)
        {
            return Versions(service);
        }

        var token = request.Headers["X-Auth-Token"].ToString();
        if (service == 0 && route == "POST auth/tokens")
        {
            return Login(body);
        }

        if (!_tokens.TryGetValue(token, out var session))
        {
            return Results.StatusCode(StatusCodes.Status401Unauthorized);
        }

        // In limits, RAM used counts 4096 MB for every server whatever its flavor, so three
        // servers read 12288 of 65536, whereas Nova adds up the flavors' RAM.
        JsonNode? result = (service, route) switch
        {
            (0, "GET auth/tokens") => _tokens.TryGetValue(request.Headers["X-Subject-Token"].ToString(), out var subject)
                ? TokenBody(subject) : null,
            (0, "DELETE auth/tokens") => _tokens.Remove(request.Headers["X-Subject-Token"].ToString()) ? new JsonObject() : null,
            (0, "GET auth/projects") => new JsonObject
            {
                ["projects"] = new JsonArray(new JsonObject
                {
                    ["id"] = ProjectId, ["name"] = "svm-project", ["domain_id"] = DomainId, ["parent_id"] = DomainId,
                    ["enabled"] = true, ["is_domain"] = false
                }),
                ["links"] = new JsonObject { ["next"] = null }
            },
            (0, "GET domains") => new JsonObject
            {
                ["domains"] = new JsonArray(new JsonObject { ["id"] = DomainId, ["name"] = "Default", ["enabled"] = true }),
                ["links"] = new JsonObject { ["next"] = null }
            },
            (1, "GET servers/detail") => new JsonObject
            {
                ["servers"] = new JsonArray(_servers.Values.Select(ServerBody).ToArray<JsonNode?>()), ["servers_links"] = new JsonArray()
            },
            (1, "GET servers/*") => new JsonObject { ["server"] = ServerBody(GetServer(id)) },
            (1, "POST servers") => CreateServer(body["server"]!.AsObject(), body["os:scheduler_hints"]?["group"]),
            (1, "DELETE servers/*") => DeleteServer(GetServer(id)),
            (1, "POST servers/*/action") => ServerAction(GetServer(id), body),
            (1, "GET servers/*/os-interface") => new JsonObject
            {
                ["interfaceAttachments"] = new JsonArray(GetServer(id).PortIds.Select(portId => (JsonNode?)new JsonObject
                {
                    ["port_id"] = portId, ["net_id"] = _ports[portId]["network_id"]!.DeepClone(),
                    ["mac_addr"] = _ports[portId]["mac_address"]!.DeepClone(), ["port_state"] = "ACTIVE"
                }).ToArray())
            },
            (1, "POST servers/*/os-interface") => Attach(GetServer(id), (string)body["interfaceAttachment"]!["port_id"]!),
            (1, "DELETE servers/*/os-interface/*") => GetServer(id).PortIds.Remove(rest[3]) ? new JsonObject() : null,
            (1, "GET flavors/detail") => new JsonObject
            {
                ["flavors"] = new JsonArray(Flavor("1", "m1.small", 1, 1024, 10), Flavor("2", "svm.medium", 4, 4096, 40)),
                ["flavors_links"] = new JsonArray()
            },
            (1, "GET limits") => new JsonObject
            {
                ["limits"] = new JsonObject { ["absolute"] = new JsonObject { ["maxTotalRAMSize"] = 65536, ["totalRAMUsed"] = _servers.Count * 4096 } }
            },
            (1, "GET os-server-groups") => new JsonObject
            {
                ["server_groups"] = new JsonArray(new JsonObject { ["id"] = "group-1", ["name"] = "svm-group", ["members"] = new JsonArray(_groupMembers.Select(m => (JsonNode?)m).ToArray()) })
            },
            (1, "GET os-availability-zone") => new JsonObject
            {
                ["availabilityZoneInfo"] = new JsonArray(new JsonObject { ["zoneName"] = NovaZone, ["zoneState"] = new JsonObject { ["available"] = true } })
            },
            (1, "GET os-hypervisors/detail") => new JsonObject
            {
                ["hypervisors"] = new JsonArray(new JsonObject
                {
                    ["id"] = 1, ["hypervisor_hostname"] = "compute-1",
                    ["cpu_info"] = new JsonObject { ["topology"] = new JsonObject { ["sockets"] = 2, ["cores"] = 4 } }
                })
            },
            (2, "GET images/*") => GetImage(id).DeepClone(),
            (2, "POST images") => CreateImage(body),
            (2, "PUT images/*/file") => SetImageActive(GetImage(id)),
            (2, "DELETE images/*") => _images.Remove(id!) ? new JsonObject() : null,
            (3, "GET networks") => new JsonObject
            {
                ["networks"] = new JsonArray(Network("net-public", "public"), Network("net-private", "private")), ["networks_links"] = new JsonArray()
            },
            (3, "GET security-groups") => new JsonObject
            {
                ["security_groups"] = new JsonArray(new JsonObject { ["id"] = "secgroup-default", ["name"] = "default", ["project_id"] = ProjectId })
            },
            (3, "GET ports/*") => _ports.TryGetValue(id!, out var port) ? new JsonObject { ["port"] = port.DeepClone() } : null,
            (3, "POST ports") => CreatePort(body["port"]!.AsObject()),
            (3, "DELETE ports/*") => _ports.Remove(id!) ? new JsonObject() : null,
            (4, "GET types") => new JsonObject
            {
                ["volume_types"] = new JsonArray(new JsonObject { ["id"] = "type-ssd", ["name"] = "ssd", ["description"] = "SSD volumes" })
            },
            (4, "POST volumes") => CreateVolume(body["volume"]!.AsObject()),
            (4, "GET volumes/*") => ReadVolume(id),
            (4, "DELETE volumes/*") => _volumes.Remove(id!) ? new JsonObject() : null,
            _ => null
        };
        return result == null ? Results.NotFound() : StandInHost.Json(result);
    }

    /// <summary>
    /// Keystone lists its version with a 300 as the real one does; the others list a current one.
    /// </summary>
    private IResult Versions(int service)
    {
        if (service == 0)
        {
            var keystone = new JsonObject { ["versions"] = new JsonObject { ["values"] = new JsonArray(Version("v3.14", "stable", Url(0) + "/v3/")) } };
            return StandInHost.Json(keystone, StatusCodes.Status300MultipleChoices);
        }

        var id = new[] { "", "v2.1", "v2", "v2.0", "v3" }[service];
        return StandInHost.Json(new JsonObject { ["versions"] = new JsonArray(Version(id, "CURRENT", $"{Url(service)}/{id}/")) });
    }

    private static JsonObject Version(string id, string status, string self) => new()
    {
        ["id"] = id, ["status"] = status, ["links"] = new JsonArray(new JsonObject { ["rel"] = "self", ["href"] = self })
    };

    /// <summary>
    /// A password login is unscoped; a token login scoped to the project gets the catalog.
    /// </summary>
    private IResult Login(JsonObject body)
    {
        var identity = body["auth"]?["identity"];
        string? projectId = null;
        // A scope sent with a password login is ignored, so that token is always unscoped and has
        // no catalog, whereas Keystone would scope it to the project named.
        if ((string?)identity?["methods"]?[0] == "password")
        {
            var user = identity["password"]?["user"];
            if ((string?)user?["name"] != _user || (string?)user["password"] != _password || (string?)user["domain"]?["name"] != "Default")
            {
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            }
        }
        else if (_tokens.ContainsKey((string?)identity?["token"]?["id"] ?? ""))
        {
            projectId = (string?)body["auth"]!["scope"]?["project"]?["id"];
            if (projectId != ProjectId)
            {
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            }
        }
        else
        {
            return Results.StatusCode(StatusCodes.Status401Unauthorized);
        }

        var id = Guid.NewGuid().ToString("N");
        _tokens[id] = new Token(projectId, DateTime.UtcNow);
        return new TokenResult(id, TokenBody(_tokens[id]).ToJsonString());
    }

    private sealed class TokenResult(string token, string body) : IResult
    {
        public Task ExecuteAsync(HttpContext httpContext)
        {
            httpContext.Response.StatusCode = StatusCodes.Status201Created;
            httpContext.Response.Headers["X-Subject-Token"] = token;
            httpContext.Response.ContentType = "application/json";
            return httpContext.Response.WriteAsync(body);
        }
    }

    private JsonObject TokenBody(Token token)
    {
        // expires_at is an hour after issue but is never checked, so tokens stay valid until
        // revoked, whereas Keystone refuses an expired one.
        var details = new JsonObject
        {
            ["issued_at"] = token.IssuedAt.ToString("O"), ["expires_at"] = token.IssuedAt.AddHours(1).ToString("O")
        };
        if (token.ProjectId != null)
        {
            details["catalog"] = new JsonArray(Enumerable.Range(1, Services.Length - 1).Select(service => (JsonNode?)new JsonObject
            {
                ["type"] = Services[service],
                ["endpoints"] = new JsonArray(new JsonObject
                {
                    ["id"] = $"endpoint-{service}", ["url"] = Url(service) + "/", ["region"] = "RegionOne", ["region_id"] = "RegionOne", ["interface"] = "public"
                })
            }).ToArray());
        }

        return new JsonObject { ["token"] = details };
    }

    private Server GetServer(string? id) => _servers.GetValueOrDefault(id ?? "") ?? throw new ApiError(404, "no such server");

    private JsonObject GetImage(string? id) => _images.GetValueOrDefault(id ?? "") ?? throw new ApiError(404, "no such image");

    /// <summary>
    /// A server reads as built once it has been created; its addresses are those of its ports.
    /// </summary>
    private JsonObject ServerBody(Server server)
    {
        var reply = new JsonObject
        {
            ["id"] = server.Id, ["name"] = server.Request["name"]!.DeepClone(), ["tenant_id"] = ProjectId, ["status"] = server.Status,
            ["OS-EXT-SRV-ATTR:hypervisor_hostname"] = "compute-1", ["OS-EXT-AZ:availability_zone"] = NovaZone,
            ["metadata"] = server.Request["metadata"]?.DeepClone() ?? new JsonObject(),
            ["addresses"] = new JsonObject(server.PortIds.Select(portId => _ports[portId])
                .GroupBy(port => (string)port["network_id"]!)
                .Select(network => KeyValuePair.Create<string, JsonNode?>(network.Key, new JsonArray(network
                    .SelectMany(port => port["fixed_ips"]!.AsArray())
                    .Select(ip => (JsonNode?)new JsonObject { ["addr"] = ip!["ip_address"]!.DeepClone(), ["version"] = 4 }).ToArray()))))
        };
        // The reply is built before the change, so the first read after creation shows BUILD and
        // every later read shows ACTIVE. A real Nova moves the state on its own as the boot goes
        // on.
        if (server.Status == "BUILD")
        {
            server.Status = "ACTIVE";
        }

        return reply;
    }

    /// <summary>
    /// The server boots from its volumes and gets the ports it names, which must exist.
    /// </summary>
    private JsonNode CreateServer(JsonObject request, JsonNode? group)
    {
        if (request["user_data"] is { } userData && !Convert.TryFromBase64String((string)userData!, new byte[((string)userData!).Length], out _))
        {
            throw new ApiError(400, "user data is not base64");
        }

        var server = new Server { Id = Guid.NewGuid().ToString(), Request = (JsonObject)request.DeepClone() };
        foreach (var network in request["networks"]?.AsArray() ?? new JsonArray())
        {
            var portId = (string)network!["port"]!;
            if (!_ports.ContainsKey(portId))
            {
                throw new ApiError(400, "no such port");
            }

            server.PortIds.Add(portId);
        }

        foreach (var device in request["block_device_mapping_v2"]?.AsArray() ?? new JsonArray())
        {
            if ((bool?)device!["delete_on_termination"] == true)
            {
                server.VolumeIds.Add((string)device["uuid"]!);
            }
        }

        // Any group hint adds the server to the one listed group-1, whatever id it names, whereas
        // Nova puts it in the group that is named.
        if (group != null)
        {
            _groupMembers.Add(server.Id);
        }

        _servers[server.Id] = server;
        return new JsonObject { ["server"] = new JsonObject { ["id"] = server.Id } };
    }

    /// <summary>
    /// The ports stay (they were passed by id); the volumes deleted on termination go with it.
    /// </summary>
    private JsonNode DeleteServer(Server server)
    {
        // The server and its volumes go at once, while in Nova the deletion carries on after the
        // reply.
        _servers.Remove(server.Id);
        _groupMembers.Remove(server.Id);
        foreach (var volumeId in server.VolumeIds)
        {
            _volumes.Remove(volumeId);
        }

        return new JsonObject();
    }

    private static JsonNode ServerAction(Server server, JsonObject action)
    {
        // Only these four moves exist, and resume, unpause and reboot get a 409. A server that is
        // PAUSED or SUSPENDED can therefore never leave that state here, unlike on Nova.
        server.Status = action.First().Key switch
        {
            "os-start" when server.Status == "SHUTOFF" => "ACTIVE",
            "os-stop" when server.Status == "ACTIVE" => "SHUTOFF",
            "pause" when server.Status == "ACTIVE" => "PAUSED",
            "suspend" when server.Status == "ACTIVE" => "SUSPENDED",
            _ => throw new ApiError(409, $"cannot {action.First().Key} a server in state {server.Status}")
        };
        return new JsonObject();
    }

    private JsonNode Attach(Server server, string portId)
    {
        if (!_ports.ContainsKey(portId))
        {
            throw new ApiError(404, "no such port");
        }

        server.PortIds.Add(portId);
        return new JsonObject { ["interfaceAttachment"] = new JsonObject { ["port_id"] = portId } };
    }

    private static JsonNode Flavor(string id, string name, int vcpus, int ram, int disk) => new JsonObject
    {
        ["id"] = id, ["name"] = name, ["vcpus"] = vcpus, ["ram"] = ram, ["disk"] = disk
    };

    private static JsonNode Network(string id, string name) => new JsonObject
    {
        ["id"] = id, ["name"] = name, ["port_security_enabled"] = true
    };

    private JsonNode CreateImage(JsonObject request)
    {
        var image = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(), ["name"] = request["name"]?.DeepClone(), ["status"] = "queued", ["visibility"] = "private",
            ["disk_format"] = request["disk_format"]?.DeepClone(), ["container_format"] = request["container_format"]?.DeepClone()
        };
        _images[(string)image["id"]!] = image;
        return image.DeepClone();
    }

    private static JsonNode SetImageActive(JsonObject image)
    {
        image["status"] = "active";
        return new JsonObject();
    }

    /// <summary>
    /// A port without fixed addresses gets the guest address.
    /// </summary>
    private JsonNode CreatePort(JsonObject request)
    {
        var networkId = (string?)request["network_id"];
        if (networkId is not ("net-public" or "net-private"))
        {
            throw new ApiError(404, "no such network");
        }

        var fixedIps = request["fixed_ips"]?.AsArray().Select(ip => (string)ip!["ip_address"]!).ToArray() is { Length: > 0 } ips ? ips : new[] { _guestIp };
        // The port keeps status DOWN even once attached, while os-interface always reports ACTIVE.
        // Neutron would change the status as the port comes up.
        var port = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(), ["network_id"] = networkId, ["status"] = "DOWN",
            ["mac_address"] = $"fa:16:3e:00:00:{++_lastMac:x2}",
            ["fixed_ips"] = new JsonArray(fixedIps.Select(ip => (JsonNode?)new JsonObject { ["ip_address"] = ip, ["subnet_id"] = $"{networkId}-subnet" }).ToArray()),
            ["port_security_enabled"] = request["port_security_enabled"]?.DeepClone() ?? true,
            ["security_groups"] = request["security_groups"]?.DeepClone() ?? new JsonArray("secgroup-default")
        };
        _ports[(string)port["id"]!] = port;
        return new JsonObject { ["port"] = port.DeepClone() };
    }

    private JsonNode CreateVolume(JsonObject request)
    {
        var imageId = (string?)request["imageRef"];
        if (imageId != null && (string?)GetImage(imageId)["status"] != "active")
        {
            throw new ApiError(400, "image is not active");
        }

        var volume = (JsonObject)request.DeepClone();
        volume["id"] = Guid.NewGuid().ToString();
        volume["status"] = "creating";
        _volumes[(string)volume["id"]!] = volume;
        return new JsonObject { ["volume"] = volume.DeepClone() };
    }

    private JsonNode? ReadVolume(string? id)
    {
        if (!_volumes.TryGetValue(id ?? "", out var volume))
        {
            return null;
        }

        var reply = new JsonObject { ["volume"] = volume.DeepClone() };
        // As with servers, the reply is copied before the change, so the first read shows creating
        // and every later one shows available. A real Cinder moves the status on its own.
        volume["status"] = "available";
        return reply;
    }
}
