/*
 * Connects the older facade to the FusionCompute REST server, first with a wrong password. It then
 * reads the version and the inventory, where a single host and a single machine under it are
 * expected.
 */
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Huawei;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.FusionCompute;

/// <summary>
/// The old-generation facade (Daldario.Virtualization.Huawei) as Daldario.Virtualization.Core's factory makes it, against the FusionCompute stand-in.
/// </summary>
public class FusionComputeFacadeTests
{
    [Fact]
    public void ConnectsAndListsHostsAndMachinesOfTheSites()
    {
        using var fc = new RestStandIn("fc", true, "--fc:user=admin", "--fc:password=secret");
        using var facade = new FusionComputeServiceFacade(RestStandIn.Logger);

        // A refused login gives AccessDenied and leaves the same facade able to connect again.
        Assert.Equal(ConnectionError.AccessDenied, Assert.Throws<VirtualizationServiceFacadeException>(() => facade.Connect(fc.Address, "admin", "wrong")).Error);

        facade.Connect(fc.Address, "admin", "secret");
        var inventory = facade.GetInventoryObjects();

        Assert.Equal("v8.0", facade.ServiceInfo.Version);
        var host = Assert.Single(inventory, x => x.Type == InventoryObjectType.Host);
        // Properties come back as strings, so the core and processor counts are compared as text.
        Assert.Equal(("127.0.0.1", "16", "2"), (host.Properties[PropertyKey.Address], host.Properties[PropertyKey.NumberOfCores], host.Properties[PropertyKey.NumberOfProcessors]));
        var vm = Assert.Single(inventory, x => x.Type == InventoryObjectType.VirtualMachine);
        Assert.Equal((host.Id, "app-01"), (vm.ParentId, vm.Properties[PropertyKey.Name]));
    }
}
