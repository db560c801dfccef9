using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.Nutanix;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.Nutanix;

/// <summary>
/// The old-generation facade (Daldario.Virtualization.Nutanix) as Daldario.Virtualization.Core's factory makes it, against the Prism Element stand-in.
/// </summary>
public class NutanixFacadeTests
{
    [Fact]
    public void ConnectsAndListsHostsAndMachinesOfTheCluster()
    {
        using var prism = new RestStandIn("nutanix", true, "--nutanix:user=admin", "--nutanix:password=secret");
        using var facade = new NutanixServiceFacade(RestStandIn.Logger);

        // Connect with the wrong password does not throw; the refusal shows up only when
        // GetInventoryObjects reaches the service, as AccessDenied. The same facade is then
        // connected again with the right password.
        facade.Connect(prism.Address, "admin", "wrong");
        Assert.Equal(ConnectionError.AccessDenied, Assert.Throws<VirtualizationServiceFacadeException>(() => facade.GetInventoryObjects()).Error);

        facade.Connect(prism.Address, "admin", "secret");
        var inventory = facade.GetInventoryObjects();

        Assert.Equal("6.5", facade.ServiceInfo.Version);
        var host = Assert.Single(inventory, x => x.Type == InventoryObjectType.Host);
        // Host properties are compared as strings: the address, 16 cores and 2 processors.
        Assert.Equal(("127.0.0.1", "16", "2"), (host.Properties[PropertyKey.Address], host.Properties[PropertyKey.NumberOfCores], host.Properties[PropertyKey.NumberOfProcessors]));
        var vm = Assert.Single(inventory, x => x.Type == InventoryObjectType.VirtualMachine);
        Assert.Equal((host.Id, "db-01"), (vm.ParentId, vm.Properties[PropertyKey.Name]));
    }
}
