/*
 * Checks the old-generation Virtuozzo facade against a RestStandIn server in "vms" mode that
 * accepts one fixed user. The first test connects the facade and then creates a machine through a
 * separate VmsRestHandler, so the facade learns of the machine only as a change on the service. It
 * then checks that GetUpdates returns that change and that the inventory forms a tree of root,
 * cluster, node and machine. The second test shows that a bad password comes back as a facade
 * exception carrying AccessDenied.
 */
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.Virtuozzo;
using Daldario.VIIS.Logging;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.Virtuozzo;

/// <summary>
/// The old-generation Virtuozzo facade (Daldario.Virtualization.Virtuozzo) against the VMS stand-in.
/// </summary>
public class VmsFacadeTests
{
    private static readonly IComponentLogger Logger = RestStandIn.Logger;

    [Fact]
    public async Task ListsClusterAndNodeAndReportsANewMachine()
    {
        using var standIn = new RestStandIn("vms", true, "--vms:user=admin", "--vms:password=Vms-pass");
        using var facade = new VmsServiceFacade(InfrastructureType.BasisVControl, Logger);
        // The facade connects before the machine exists, so the single Add asserted below is the
        // change seen since this point.
        facade.Connect(standIn.Address, "admin", "Vms-pass");

        // The handler uses the same credentials as the facade, but it is a separate client; its
        // requests reach the facade only through the service.
        using (var handler = new VmsRestHandler(standIn.Address, "admin", "Vms-pass", Logger))
        {
            await handler.AuthorizeAsync();
            // Creates machine "web" on node 1 through a plain POST to the vm resource.
            await handler.PostAsync<Daldario.Virtualization.Virtuozzo.Models.ResponseDto>("vm", new Dictionary<string, string>
            {
                ["node_id"] = "1", ["name"] = "web", ["description"] = "a web server"
            });
        }

        var added = Assert.Single(facade.GetUpdates());
        Assert.Equal((OperationType.Add, "cluster:1/node:1/vm:1", "cluster:1/node:1", "web"),
            (added.Operation, added.Object.Id, added.Object.ParentId, added.Object.Properties[PropertyKey.Name]));
        var inventory = facade.GetInventoryObjects();
        // Each id extends its parent's id with a further type:number segment, so the node id is
        // the cluster id plus "/node:1".
        Assert.Equal(new[] { "vms_root", "cluster:1", "cluster:1/node:1", "cluster:1/node:1/vm:1" }, inventory.Select(item => item.Id));
        // Index 2 is the node, following the order asserted just above.
        var host = inventory.ElementAt(2);
        Assert.Equal((InventoryObjectType.Host, "127.0.0.1", "8", "2"), (host.Type, host.Properties[PropertyKey.Address],
            host.Properties[PropertyKey.NumberOfCores], host.Properties[PropertyKey.NumberOfProcessors]));
        // The infrastructure version is carried on the root object, the first item in the list.
        Assert.Equal("7.0/7.0.0-1", inventory.First().Properties[PropertyKey.InfrastructureVersion]);
        Assert.Equal("BasisVControl", facade.ServiceInfo.Name);
    }

    [Fact]
    public void AWrongPasswordIsRefused()
    {
        using var standIn = new RestStandIn("vms", true, "--vms:user=admin", "--vms:password=Vms-pass");
        using var facade = new VmsServiceFacade(InfrastructureType.Rosplatforma, Logger);

        // Connect throws instead of returning a status; the kind of failure is read from the
        // exception's Error.
        var error = Assert.Throws<VirtualizationServiceFacadeException>(() => facade.Connect(standIn.Address, "admin", "wrong"));

        Assert.Equal(ConnectionError.AccessDenied, error.Error);
    }
}
