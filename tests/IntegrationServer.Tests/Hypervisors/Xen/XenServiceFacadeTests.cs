/*
 * Checks the old-generation Xen facade against a RestStandIn server in "xen" mode. The test first
 * shows that a bad password fails with AccessDenied, and that the same server reached as localhost
 * fails with InvalidCertificate. It then connects and checks the service version and OS edition,
 * the host's address and processor and core counts, and that one machine, under the host, is
 * listed.
 */
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.Xen;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.Xen;

/// <summary>
/// The old-generation Xen facade, as Daldario.Virtualization.Core's VirtualizationServiceFacadeFactory makes it.
/// </summary>
public sealed class XenServiceFacadeTests : IDisposable
{
    private readonly RestStandIn _xen = new("xen", true, "--xen:user=root", "--xen:password=Xen-pass1");

    public void Dispose() => _xen.Dispose();

    [Fact]
    public void ListsTheHostAndItsRunningMachines()
    {
        using var facade = new XenServiceFacade(InfrastructureType.Xen, RestStandIn.Logger);
        var address = _xen.Address;
        // Both failed Connect calls use the same facade instance that later connects.
        Assert.Equal(ConnectionError.AccessDenied,
            Assert.Throws<VirtualizationServiceFacadeException>(() => facade.Connect(address, "root", "wrong")).Error);
        // Same port, host name localhost: the facade reports InvalidCertificate.
        Assert.Equal(ConnectionError.InvalidCertificate, Assert.Throws<VirtualizationServiceFacadeException>(() =>
            facade.Connect(new ServiceAddress(new HostAddress("localhost"), address.Port), "root", "Xen-pass1")).Error);
        facade.Connect(address, "root", "Xen-pass1");

        Assert.Equal(("8.2.1", "linux: 4.19.0+1"), (facade.ServiceInfo.Version, facade.ServiceInfo.OsEdition));
        var inventory = facade.GetInventoryObjects();
        var host = Assert.Single(inventory, item => item.Type == InventoryObjectType.Host);
        Assert.Equal(("127.0.0.1", "2", "8"), (host.Properties[PropertyKey.Address], host.Properties[PropertyKey.NumberOfProcessors], host.Properties[PropertyKey.NumberOfCores]));
        // XenHypervisorTests reads both svm-1 and web server from a server started the same way;
        // this facade lists web server alone.
        var machine = Assert.Single(inventory, item => item.Type == InventoryObjectType.VirtualMachine);
        Assert.Equal(("web server", host.Id), (machine.Properties[PropertyKey.Name], machine.ParentId));
    }
}
