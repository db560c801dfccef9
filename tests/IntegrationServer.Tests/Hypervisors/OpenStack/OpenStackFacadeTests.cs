/*
 * Runs the old-generation OpenStack facade against the cloud shared with OpenStackSessionTests and
 * reuses that cloud's certificate validator and config. Unlike the Nutanix facade, it refuses a
 * wrong password in Connect itself. A second test builds a connection status by hand to check how
 * OpenStackConnectionDetails groups endpoints by region and service type.
 */
using Daldario.Viis.Infrastructures.Model.OpenStack;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.OpenStack;
using OpenstackClient.Model;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.OpenStack;

/// <summary>
/// The old-generation facade (Daldario.Virtualization.OpenStack) as Daldario.Virtualization.Core's factory makes it, against the OpenStack stand-in.
/// </summary>
public class OpenStackFacadeTests
{
    [Fact]
    public void ConnectsAndListsProjectHostsAndMachines()
    {
        var cloud = OpenStackSessionTests.Cloud;
        using var facade = new OpenStackServiceFacade(OpenStackPlatformType.OpenStack, cloud.Validator, cloud.Config, RestStandIn.Logger);
        var settings = new OpenStackSpecificSettings { Protocol = "http", RegionId = "RegionOne" };

        var refused = Assert.Throws<VirtualizationServiceFacadeException>(() => facade.Connect(cloud.Address, settings, "Default", "admin", "wrong"));
        Assert.Equal(ConnectionError.AccessDenied, refused.Error);

        facade.Connect(cloud.Address, settings, "Default", "admin", "secret");
        var inventory = facade.GetInventoryObjects();

        // In this facade's inventory the project appears as a Host object, picked out by its id.
        var project = Assert.Single(inventory, x => x.Type == InventoryObjectType.Host && x.Id == "0e3c1f4b5a6d47e8");
        var vm = Assert.Single(inventory, x => x.Type == InventoryObjectType.VirtualMachine);
        Assert.Equal((project.Id, "web-01"), (vm.ParentId, vm.Properties[PropertyKey.Name]));
        // Only the out values are checked, 2 sockets and 8 cores; the method's return value is not
        // asserted.
        facade.TryGetHostCpuInfoForVm(vm, out var sockets, out var cores);
        Assert.Equal((2, 8), (sockets, cores));
    }

    [Fact]
    public void ConnectionDetailsKeepEveryEndpointOfAServiceType()
    {
        // Two compute endpoints on different addresses in the same region, "RegionOne", both
        // connected.
        var status = new OpenstackClient.Interfaces.ConnectionStatusInfo(OpenstackClient.Interfaces.ConnectionState.Connected, OpenstackClient.Interfaces.ConnectionStateReason.None)
        {
            ServicesConnectionStatuses = new[] { "http://127.0.0.1:8774/v2.1", "http://127.0.0.2:8774/v2.1" }
                .Select(url => new OpenstackClient.Interfaces.ServiceConnectionStatusInfo(ServiceType.Compute, new Uri(url), "http", "v2.1", "RegionOne",
                    OpenstackClient.Interfaces.ConnectionState.Connected, OpenstackClient.Interfaces.ConnectionStateReason.None, string.Empty))
                .ToList()
        };

        var details = new OpenStackConnectionDetails(status, new[] { ServiceType.Compute }, RestStandIn.Logger);

        var region = Assert.Single(details.Regions);
        Assert.Equal(new[] { "127.0.0.1:8774", "127.0.0.2:8774" }, region.Endpoints[ServiceType.Compute].Select(x => x.Address.AsString));
    }
}
