/*
 * Checks two views of one registered vCenter: the balancing inventory with its versioned updates
 * and VM-UUID lookups, and the deploy-side object tree queried by parent and type. The first test
 * changes the hypervisor directly through a VCenterSession, outside the server. It then waits for
 * the change to show up as a removal in the inventory updates, and for the whitelist lookup to
 * reject the removed machine.
 */
using System.Net;
using System.Text.Json;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.VmWare;
using Daldario.Viis.Infrastructures.Model;
using Configuration;
using Daldario.VIIS.Logging;
using Xunit;

namespace IntegrationServer.Tests.Infrastructures;

/// <summary>
/// The balancing inventory (old-generation connection) and the deploy-side object tree
/// (Virtualization3) of an infrastructure on the vCenter stand-in.
/// </summary>
public sealed class InventoryTests : IDisposable
{
    private readonly InfrastructureApi _api = new();

    public void Dispose() => _api.Dispose();

    /// <summary>
    /// Inventory items carry their attributes as a list of name/value objects. Single() throws if
    /// the name is missing or appears more than once.
    /// </summary>
    private static string Property(JsonElement item, string name) =>
        item.GetProperty("properties").EnumerateArray().Single(property => property.GetProperty("name").GetString() == name).GetProperty("value").GetString();

    [Fact]
    public async Task InventoryHostsUpdatesAndTheWhitelistFollowTheHypervisor()
    {
        var id = await _api.AddVCenter();
        var (_, inventory) = await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/inventory");
        var objects = inventory.GetProperty("addObjects").EnumerateArray().ToList();
        var host = objects.Single(item => item.GetProperty("type").GetString() == "Host");
        // Machines are keyed by their Name property; ToDictionary throws if two machines share a
        // name.
        var machines = objects.Where(item => item.GetProperty("type").GetString() == "VirtualMachine").ToDictionary(item => Property(item, "Name"));
        var webServer = Property(machines["web server"], "Uuid");

        // Looks up a host by the machine's Uuid property and expects the one Host from the
        // inventory.
        var (_, machineHost) = await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/hosts?machineUuid={webServer}");
        Assert.Equal(host.GetProperty("id").GetString(), machineHost.GetProperty("id").GetString());
        // The vmUuid filter returns the infrastructures that list the machine; here that is
        // exactly the one just added.
        var (_, whitelisted) = await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures?vmUuid={webServer}");
        Assert.Equal(id, whitelisted.GetProperty("infrastructures").EnumerateArray().Single().GetProperty("infrastructureId").GetString());

        // Opens a session straight to vCenter with the same credentials as the register, so the
        // machine is deleted without going through the server under test.
        using (var session = new VCenterSession(new VirtualInfrastructureConnectionSettings(ServiceAddress.Create(_api.VCenterAddress), HypervisorType.VmWare,
                   new CredentialSettings(null, InfrastructureApi.User, InfrastructureApi.Password)), new SshClientFactory(), _api.Get<IConfigDataProvider>(),
                   ComponentLogger.CreateEmptyLogger()))
        {
            session.Connect();
            var vCenterHost = (Host)session.ManagedHosts.Single();
            // WaitCompletion blocks until the delete task ends, and IsSucceeded turns its result
            // into the asserted boolean.
            Assert.True(vCenterHost.DeleteVirtualMachine(vCenterHost.Machines.Single(machine => machine.Name == "web server")).WaitCompletion().IsSucceeded());
        }

        // The version of the first inventory read is the base for asking which changes came after
        // it.
        var version = inventory.GetProperty("version").GetInt32();
        // Polls the updates since that version until removeObjects holds the deleted machine's
        // inventory id.
        Poll.Until(async () => (await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/inventory/updates?version={version}"))
            .Body.GetProperty("removeObjects").EnumerateArray().Any(item => item.GetProperty("id").GetString() == machines["web server"].GetProperty("id").GetString()));
        // Once the machine is gone, the vmUuid lookup answers 400 rather than an empty list.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures?vmUuid={webServer}")).Status);
    }

    [Fact]
    public async Task ObjectsAreListedUnderAParentByType()
    {
        var id = await _api.AddVCenter();
        // With no parent, asking for Host returns hosts under locations and nothing under vms.
        var (_, hosts) = await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/objects?objectTypes=Host");
        Assert.Equal(0, hosts.GetProperty("vms").GetArrayLength());
        var host = hosts.GetProperty("locations").EnumerateArray().Single();
        Assert.Equal("127.0.0.1", host.GetProperty("name").GetString());
        var hostId = host.GetProperty("id").GetString();

        var (_, svms) = await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/objects?parentId={hostId}&objectTypes=SVM");
        var svm = svms.GetProperty("vms").EnumerateArray().Single();
        Assert.Equal(("svm-1", true, hostId), (svm.GetProperty("name").GetString(), svm.GetProperty("isSvm").GetBoolean(), svm.GetProperty("parentId").GetString()));
        // The + in the query joins the SVM and VM types. Sorting the names makes the check
        // independent of the server's order.
        var (_, all) = await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/objects?parentId={hostId}&objectTypes=SVM+VM");
        Assert.Equal(new[] { "svm-1", "web server" }, all.GetProperty("vms").EnumerateArray().Select(vm => vm.GetProperty("name").GetString()).Order());

        // An unknown parentId is a 404 with its own code, not an empty result.
        var (status, error) = await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}/objects?parentId=unknown");
        Assert.Equal((HttpStatusCode.NotFound, "VIRINF_InventoryObjectNotFound"), (status, error.GetProperty("Code").GetString()));
    }
}
