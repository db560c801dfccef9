/*
 * Checks the old-generation VMware facade against a RestStandIn server in "vcenter" mode with user
 * "reader". First it checks that a bad password fails with AccessDenied. It then reads an
 * inventory of one host and two machines and finds no pending updates. Finally it deletes one
 * machine through a separate VCenterSession and expects exactly that deletion from GetUpdates.
 */
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.VmWare;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.VmWare;

/// <summary>
/// The old-generation VMware facade, as Daldario.Virtualization.Core's VirtualizationServiceFacadeFactory makes it.
/// </summary>
public sealed class VmWareServiceFacadeTests : IDisposable
{
    private readonly RestStandIn _vCenter = new("vcenter", true, "--vcenter:user=reader", "--vcenter:password=Rd-pass1");

    public void Dispose() => _vCenter.Dispose();

    [Fact]
    public void ListsHostsAndMachinesAndReportsTheirChanges()
    {
        using var facade = new VmWareServiceFacade(RestStandIn.Logger);
        var address = _vCenter.Address;
        // The same facade instance is used again after the failed Connect.
        Assert.Equal(ConnectionError.AccessDenied,
            Assert.Throws<VirtualizationServiceFacadeException>(() => facade.Connect(address, "reader", "wrong")).Error);
        facade.Connect(address, "reader", "Rd-pass1");

        var inventory = facade.GetInventoryObjects();
        var host = Assert.Single(inventory, item => item.Type == InventoryObjectType.Host);
        Assert.Equal("16", host.Properties[PropertyKey.NumberOfCores]);
        var machines = inventory.Where(item => item.Type == InventoryObjectType.VirtualMachine).ToDictionary(item => item.Properties[PropertyKey.Name]);
        // Order sorts the names, so the check does not rest on the server's ordering.
        Assert.Equal(new[] { "svm-1", "web server" }, machines.Keys.Order());
        Assert.All(machines.Values, machine => Assert.Equal(host.Id, machine.ParentId));
        // Nothing has changed since Connect, so no updates are pending.
        Assert.Empty(facade.GetUpdates());

        // The deletion goes through the newer VCenterSession with the same credentials, so the
        // facade learns of it only from the server.
        using (var session = VCenterSessionTests.Session(_vCenter, "reader", "Rd-pass1"))
        {
            session.Connect();
            var vcenterHost = session.ManagedHosts.Cast<Daldario.Viis.Hypervisors.VmWare.Host>().Single();
            Assert.True(vcenterHost.DeleteVirtualMachine(vcenterHost.Machines.Single(machine => machine.Name == "svm-1")).WaitCompletion().IsSucceeded());
        }

        var update = Assert.Single(facade.GetUpdates());
        // The update carries the id that the facade gave svm-1 in the earlier inventory read.
        Assert.Equal((OperationType.Delete, machines["svm-1"].Id), (update.Operation, update.Object.Id));
    }
}
