// Stands in for the NSX-T manager that Daldario.Viis.Infrastructures.NsxT's client calls under /api/v1/ with Basic credentials:
// GET fabric/virtual-machines (page_size and cursor paging, included_fields, external_id filter)
// and POST fabric/virtual-machines?action=update_tags, over virtual machines kept in memory whose
// tags the calls change. Settings: nsxt:user, nsxt:password and nsxt:vms, a comma-separated list
// of the BIOS UUIDs of the machines it starts with (each gets a new external id).
using System.Text.Json.Nodes;

namespace HostStandIns;

public class NsxTStandIn : IStandIn
{
    private sealed record Vm(string ExternalId, string BiosUuid, string Name)
    {
        public JsonArray Tags { get; set; } = new();
    }

    private readonly object _lock = new();
    private readonly List<Vm> _vms = new();
    private string _credentials = "";

    public string Name => "nsxt";

    public void Map(WebApplication app)
    {
        _credentials = StandInHost.BasicAuthorization(app, Name);
        foreach (var biosUuid in (app.Configuration["nsxt:vms"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            _vms.Add(new Vm(Guid.NewGuid().ToString(), biosUuid.Trim(), $"vm-{_vms.Count + 1}"));
        }

        app.MapGet("/api/v1/fabric/virtual-machines", (HttpContext context) =>
            Authorized(context) ? List(context.Request.Query) : Results.Unauthorized());
        app.MapPost("/api/v1/fabric/virtual-machines", async (HttpContext context) =>
        {
            if (!Authorized(context))
            {
                return Results.Unauthorized();
            }

            if (context.Request.Query["action"] != "update_tags")
            {
                return Results.BadRequest();
            }

            var body = await JsonNode.ParseAsync(context.Request.Body);
            lock (_lock)
            {
                var vm = _vms.FirstOrDefault(known => known.ExternalId == (string?)body?["external_id"]);
                if (vm == null)
                {
                    return Results.NotFound();
                }

                vm.Tags = body!["tags"]?.DeepClone() as JsonArray ?? new JsonArray();
                return Results.NoContent();
            }
        });
    }

    private bool Authorized(HttpContext context) => context.Request.Headers.Authorization.ToString() == _credentials;

    /// <summary>
    /// The cursor is the index of the page's first machine; the last page carries none.
    /// </summary>
    private IResult List(IQueryCollection query)
    {
        lock (_lock)
        {
            var externalId = query["external_id"].ToString();
            var matching = _vms.Where(vm => externalId.Length == 0 || vm.ExternalId == externalId).ToList();
            var start = int.TryParse(query["cursor"], out var cursor) ? cursor : 0;
            var pageSize = int.TryParse(query["page_size"], out var size) && size > 0 ? size : 1000;
            var fields = query["included_fields"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
            var page = matching.Skip(start).Take(pageSize).Select(vm => ToJson(vm, fields)).ToArray();
            var reply = new JsonObject
            {
                ["results"] = new JsonArray(page),
                ["result_count"] = matching.Count,
                ["sort_ascending"] = true
            };
            if (start + pageSize < matching.Count)
            {
                reply["cursor"] = (start + pageSize).ToString();
            }

            return StandInHost.Json(reply);
        }
    }

    private static JsonNode ToJson(Vm vm, string[] fields)
    {
        var all = new Dictionary<string, JsonNode?>
        {
            ["display_name"] = vm.Name,
            ["external_id"] = vm.ExternalId,
            ["host_id"] = "host-1",
            ["local_id_on_host"] = vm.ExternalId,
            ["tags"] = vm.Tags.DeepClone(),
            ["compute_ids"] = new JsonArray("biosUuid:" + vm.BiosUuid, "instanceUuid:" + vm.ExternalId, "locationId:" + vm.ExternalId)
        };
        return new JsonObject(all.Where(field => fields.Length == 0 || fields.Contains(field.Key)));
    }
}
