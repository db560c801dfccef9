// Stands in for the remote management server (KSC) that Daldario.Ksc.Management.Client's client calls: POST
// /api/v1.0/{Class}.{Method} with JSON bodies under the client's own parameter names, KSCBasic login
// with session tokens, and groups, virtual servers, users, ACLs and asynchronous actions kept in
// memory and changed by the calls. Settings: ksc:user and ksc:password, the main administrator
// (a non-internal account); users added through SecurityPolicy.AddUser log in as internal ones.
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace HostStandIns;

public class KscStandIn : IStandIn
{
    private const int RootGroupId = 0;

    private sealed record Group(int Id, string Name, int? ParentId, DateTime Created);

    private sealed record VServer(int Id, string Uid, string Name, int ParentGroupId, string HostUid,
        int GroupsId, int SuperId, int UnassignedId)
    {
        public JsonNode Acl { get; set; } = new JsonObject { ["allowed"] = new JsonArray(), ["denied"] = new JsonArray(), ["roles"] = new JsonArray() };
    }

    private sealed record User(int Id, int VServerId, string Name, string Password, bool Enabled, JsonObject Attributes);

    private sealed class KscError(int code, string message) : Exception(message)
    {
        public int Code { get; } = code;
    }

    private readonly object _lock = new();
    private readonly Dictionary<int, Group> _groups = new();
    private readonly Dictionary<int, VServer> _vservers = new();
    private readonly Dictionary<int, User> _users = new();
    private readonly Dictionary<string, int> _sessions = new();
    private readonly Dictionary<string, Task<bool>> _actions = new();
    private int _lastId;
    private string _adminName = "", _adminPassword = "";

    public string Name => "ksc";

    public void Map(WebApplication app)
    {
        (_adminName, _adminPassword) = StandInHost.Credentials(app, Name);
        _groups[RootGroupId] = new Group(RootGroupId, "Managed devices", null, DateTime.UtcNow);
        app.MapPost("/api/v1.0/{method}", async (string method, HttpContext context) =>
        {
            var body = await JsonNode.ParseAsync(context.Request.Body) as JsonObject ?? new JsonObject();
            lock (_lock)
            {
                return Handle(method, body, context.Request.Headers);
            }
        });
    }

    private IResult Handle(string method, JsonObject body, IHeaderDictionary headers)
    {
        if (method == "Session.StartSession")
        {
            return StartSession(headers);
        }

        var token = headers["X-KSC-Session"].ToString();
        if (!_sessions.TryGetValue(token, out var sessionVServerId))
        {
            return Results.StatusCode(StatusCodes.Status403Forbidden);
        }

        try
        {
            JsonNode? result = method switch
            {
                "Session.Ping" => new JsonObject(),
                "Session.EndSession" => _sessions.Remove(token) ? new JsonObject() : null,
                "AsyncActionStateChecker.CheckActionState" => CheckActionState((string)body["actionId"]!),
                "VServers.AddVServerInfo" => Ret(ToJson(AddVServer((string)body["displayName"]!, (int)body["parentGroupId"]!))),
                "VServers.DelVServer" => StartAction(DeleteVServer(GetVServer((int)body["vserverId"]!))),
                "VServers.GetVServers" => Ret(Array(_vservers.Values
                    .Where(vServer => (int)body["parentGroupId"]! is var parent && (parent == -1 || parent == vServer.ParentGroupId))
                    .Select(vServer => Params(ToJson(vServer))))),
                "SecurityPolicy.AddUser" => Ret(AddUser(body["pUser"]!.AsObject(), sessionVServerId)),
                "SecurityPolicy.DeleteUser" => _users.Remove((int)body["lUserId"]!) ? new JsonObject() : throw NotFound("user"),
                "SecurityPolicy.GetUsers" => Ret(Array(_users.Values
                    .Where(user => (int)body["userId"]! is var id && (id == -1 || id == user.Id))
                    .Where(user => (int)body["vserverId"]! is var id && (id == -1 || id == user.VServerId))
                    .Select(user => Params(user.Attributes.DeepClone())))),
                "HostGroup.AddGroup" => Ret(AddGroup((string)body["pInfo"]!["name"]!, (int)body["pInfo"]!["parentId"]!)),
                "HostGroup.GetGroupId" => Ret(FindGroup((string)body["name"]!, (int)body["parentId"]!)?.Id ?? -1),
                "HostGroup.GroupIdGroups" => Ret(sessionVServerId == 0 ? RootGroupId : _vservers[sessionVServerId].GroupsId),
                "HostGroup.GetGroupInfoEx" => Ret(GroupInfo(GetGroup((int)body["id"]!), body["fields"]!.AsArray().Select(field => (string)field!))),
                "HostGroup.RemoveGroup" => StartAction(RemoveGroup(GetGroup((int)body["id"]!), (int)body["option"]!)),
                "HstAccessControl.GetScVServerAcl" => new JsonObject { ["pAclParams"] = GetVServer((int)body["nId"]!).Acl.DeepClone() },
                "HstAccessControl.SetScVServerAcl" => SetAcl(GetVServer((int)body["nId"]!), body["pAclParams"]!),
                _ => null
            };
            return result == null ? Results.NotFound() : StandInHost.Json(result);
        }
        catch (KscError error)
        {
            var reply = new JsonObject { ["PxgError"] = new JsonObject { ["code"] = error.Code, ["message"] = error.Message } };
            return StandInHost.Json(reply);
        }
    }

    /// <summary>
    /// internal="0": the main administrator; internal="1": a user of the virtual server named by
    /// X-KSC-VServer (or of the main server). The session works in that virtual server.
    /// </summary>
    private IResult StartSession(IHeaderDictionary headers)
    {
        var fields = Regex.Matches(headers.Authorization.ToString(), @"(\w+)=""([^""]*)""")
            .ToDictionary(match => match.Groups[1].Value, match => match.Groups[2].Value);
        var vServerName = headers["X-KSC-VServer"].ToString();
        var vServer = vServerName.Length == 0 ? null : _vservers.Values.FirstOrDefault(server => server.Name == Decode(vServerName));
        if (!headers.Authorization.ToString().StartsWith("KSCBasic ") || (vServerName.Length > 0 && vServer == null) ||
            !fields.TryGetValue("user", out var user) || !fields.TryGetValue("pass", out var password))
        {
            return Results.StatusCode(StatusCodes.Status401Unauthorized);
        }

        (user, password) = (Decode(user), Decode(password));

        var vServerId = vServer?.Id ?? 0;
        var isValid = fields.GetValueOrDefault("internal") == "1"
            ? _users.Values.Any(known => known.VServerId == vServerId && known.Name == user && known.Password == password && known.Enabled)
            : user == _adminName && password == _adminPassword;
        if (!isValid)
        {
            return Results.StatusCode(StatusCodes.Status401Unauthorized);
        }

        var token = Guid.NewGuid().ToString("N");
        _sessions[token] = vServerId;
        return StandInHost.Json(Ret(token));
    }

    /// <summary>
    /// The work runs in the background; the action is finalized when it is done.
    /// </summary>
    private JsonNode StartAction(Func<bool> work)
    {
        var actionId = Guid.NewGuid().ToString();
        _actions[actionId] = Task.Run(async () =>
        {
            // Each action finishes about 200 ms after it starts, whatever its work, while a real
            // server's actions take as long as their work needs.
            await Task.Delay(200);
            lock (_lock)
            {
                return work();
            }
        });
        return new JsonObject { ["strActionGuid"] = actionId };
    }

    private JsonNode CheckActionState(string actionId)
    {
        var action = _actions.GetValueOrDefault(actionId) ?? throw NotFound("action");
        var succeeded = action.IsCompletedSuccessfully && action.Result;
        return new JsonObject
        {
            ["bFinalized"] = action.IsCompleted,
            ["bSuccededFinalized"] = succeeded,
            ["lStateCode"] = action.IsCompleted && !succeeded ? 1 : 0,
            ["lNextCheckDelay"] = 100
        };
    }

    private VServer AddVServer(string name, int parentGroupId)
    {
        GetGroup(parentGroupId);
        var groups = new[] { "Managed devices", "Master server", "Unassigned devices" }
            .Select(groupName => NewGroup(groupName, null).Id).ToArray();
        var vServer = new VServer(++_lastId, Guid.NewGuid().ToString(), name, parentGroupId, Guid.NewGuid().ToString(),
            groups[0], groups[1], groups[2]);
        _vservers[vServer.Id] = vServer;
        return vServer;
    }

    private Func<bool> DeleteVServer(VServer vServer) => () =>
    {
        _vservers.Remove(vServer.Id);
        foreach (var user in _users.Values.Where(user => user.VServerId == vServer.Id).ToList())
        {
            _users.Remove(user.Id);
        }

        foreach (var group in _groups.Values.Where(group => group.Id != RootGroupId && RootOf(group) is var root &&
                     (root == vServer.GroupsId || root == vServer.SuperId || root == vServer.UnassignedId)).ToList())
        {
            _groups.Remove(group.Id);
        }

        return true;
    };

    private int AddUser(JsonObject pUser, int vServerId)
    {
        var name = (string)pUser["userName"]!;
        if (_users.Values.Any(user => user.VServerId == vServerId && user.Name == name))
        {
            throw new KscError(2012, $"User '{name}' already exists");
        }

        var id = ++_lastId;
        var enabled = (bool?)pUser["enabled"] ?? false;
        _users[id] = new User(id, vServerId, name, (string)pUser["password"]!, enabled, new JsonObject
        {
            ["KLSPL_USER_ID"] = id,
            ["KLSPL_USER_NAME"] = name,
            ["KLSPL_USER_ENABLED"] = enabled,
            ["KLSPL_USER_FULL_NAME"] = pUser["fullName"]?.DeepClone(),
            ["KLSPL_USER_DESCRIPTION"] = pUser["description"]?.DeepClone(),
            ["KLSPL_USER_MAIL"] = pUser["email"]?.DeepClone(),
            ["KLSPL_USER_PHONE"] = pUser["phone"]?.DeepClone(),
            ["KLSPL_USER_UIS"] = (bool?)pUser["uis"] ?? false
        });
        return id;
    }

    /// <summary>
    /// A group of that name under the parent is not added again: its id is returned.
    /// </summary>
    private int AddGroup(string name, int parentId)
    {
        GetGroup(parentId);
        return (FindGroup(name, parentId) ?? NewGroup(name, parentId)).Id;
    }

    private Group NewGroup(string name, int? parentId)
    {
        var group = new Group(++_lastId, name, parentId, DateTime.UtcNow);
        _groups[group.Id] = group;
        return group;
    }

    private Group? FindGroup(string name, int parentId) =>
        _groups.Values.FirstOrDefault(group => group.ParentId == parentId && group.Name == name);

    private JsonObject GroupInfo(Group group, IEnumerable<string> fields)
    {
        var path = Ancestors(group).Reverse().ToList();
        var vServer = _vservers.Values.FirstOrDefault(server => server.GroupsId == path[0].Id);
        var info = new Dictionary<string, JsonNode?>
        {
            ["id"] = group.Id,
            ["name"] = group.Name,
            ["parentId"] = group.ParentId,
            ["creationDate"] = new JsonObject { ["type"] = "datetime", ["value"] = group.Created.ToString("O") },
            ["hostsNum"] = 0,
            ["childGroupsNum"] = _groups.Values.Count(child => child.ParentId == group.Id),
            ["grp_full_name"] = string.Join("/", path.Select(ancestor => ancestor.Name)),
            ["level"] = path.Count - 1,
            ["KLVSRV_ID"] = vServer?.Id,
            ["KLVSRV_DN"] = vServer?.Name
        };
        return new JsonObject(info.Where(field => fields.Contains(field.Key)));
    }

    /// <summary>
    /// Option 1 removes only a group without subgroups; 2 and 3 remove its subgroups too (the
    /// stand-in holds no hosts). Top groups are not removed.
    /// </summary>
    private Func<bool> RemoveGroup(Group group, int option) => () =>
    {
        var subtree = _groups.Values.Where(other => Ancestors(other).Contains(group)).ToList();
        if (group.ParentId == null || (option == 1 && subtree.Count > 1))
        {
            return false;
        }

        subtree.ForEach(removed => _groups.Remove(removed.Id));
        return true;
    };

    private JsonNode SetAcl(VServer vServer, JsonNode acl)
    {
        vServer.Acl = acl.DeepClone();
        return new JsonObject();
    }

    private IEnumerable<Group> Ancestors(Group group)
    {
        for (Group? current = group; current != null; current = current.ParentId is { } parent ? _groups.GetValueOrDefault(parent) : null)
        {
            yield return current;
        }
    }

    private int RootOf(Group group) => Ancestors(group).Last().Id;

    private Group GetGroup(int id) => _groups.GetValueOrDefault(id) ?? throw NotFound("group");

    private VServer GetVServer(int id) => _vservers.GetValueOrDefault(id) ?? throw NotFound("virtual server");

    private static KscError NotFound(string what) => new(1186, $"The {what} is not found");

    private static JsonObject ToJson(VServer vServer) => new()
    {
        ["KLVSRV_ID"] = vServer.Id,
        ["KLVSRV_UID"] = vServer.Uid,
        ["KLVSRV_DN"] = vServer.Name,
        ["KLVSRV_ENABLED"] = true,
        ["KLVSRV_GRP"] = vServer.ParentGroupId,
        ["KLVSRV_HST_UID"] = vServer.HostUid,
        ["KLVSRV_LIC_ENABLED"] = true,
        ["KLVSRV_GROUPS"] = vServer.GroupsId,
        ["KLVSRV_SUPER"] = vServer.SuperId,
        ["KLVSRV_UNASSIGNED"] = vServer.UnassignedId
    };

    private static string Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

    private static JsonObject Ret(JsonNode? value) => new() { ["PxgRetVal"] = value };

    private static JsonObject Params(JsonNode value) => new() { ["type"] = "params", ["value"] = value };

    private static JsonArray Array(IEnumerable<JsonNode> items) => new(items.ToArray());
}
