using Daldario.Viis.Infrastructures.Model.OpenStack;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.OpenStack;
using OpenstackClient.Model;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.OpenStack;

/// <summary>
/// The old-generation facade (055) as 046's factory makes it, against the OpenStack stand-in.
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

        var project = Assert.Single(inventory, x => x.Type == InventoryObjectType.Host && x.Id == "0e3c1f4b5a6d47e8");
        var vm = Assert.Single(inventory, x => x.Type == InventoryObjectType.VirtualMachine);
        Assert.Equal((project.Id, "web-01"), (vm.ParentId, vm.Properties[PropertyKey.Name]));
        facade.TryGetHostCpuInfoForVm(vm, out var sockets, out var cores);
        Assert.Equal((2, 8), (sockets, cores));
    }
}
