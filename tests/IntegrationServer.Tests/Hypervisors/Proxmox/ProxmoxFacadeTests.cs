using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.Proxmox;
using Daldario.VIIS.Logging;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.Proxmox;

/// <summary>
/// The old-generation Proxmox facade (Daldario.Virtualization.Proxmox) against the Proxmox stand-in.
/// </summary>
public class ProxmoxFacadeTests
{
    /// <summary>
    /// One empty logger shared by the facades and the API client.
    /// </summary>
    private static readonly IComponentLogger Logger = RestStandIn.Logger;

    [Fact]
    public void ListsTheNodeAndItsMachinesAndReportsANewOne()
    {
        using var standIn = new RestStandIn("proxmox", true, "--proxmox:user=admin@pve", "--proxmox:password=Pr0x-pass");
        using var facade = new ProxmoxServiceFacade(Logger);
        facade.Connect(standIn.Address, "admin@pve", "Pr0x-pass");

        // The VM is made through a separate client, not the facade, so the facade can learn of it
        // only through GetUpdates.
        using (var client = new HttpProxmoxClient(standIn.Address.AsString, "admin@pve", "Pr0x-pass", Logger))
        {
            client.Send<string>(HttpMethod.Post, "/nodes/pve/qemu?vmid=100&name=web");
        }

        var added = Assert.Single(facade.GetUpdates());
        Assert.Equal(OperationType.Add, added.Operation);
        // A VM's id combines the node and the vmid: "pve/100".
        Assert.Equal("pve/100", added.Object.Id);
        Assert.Equal("web", added.Object.Properties[PropertyKey.Name]);
        Assert.True(Guid.TryParse(added.Object.Properties[PropertyKey.Uuid], out _));

        var inventory = facade.GetInventoryObjects();
        // The order is fixed as Root, Host, VirtualMachine, so ElementAt(1) is the node.
        Assert.Equal(new[] { InventoryObjectType.Root, InventoryObjectType.Host, InventoryObjectType.VirtualMachine }, inventory.Select(item => item.Type));
        var host = inventory.ElementAt(1);
        // The node's parent is "proxmox_root"; processors and cores are compared as the strings
        // "2" and "8".
        Assert.Equal(("pve", "proxmox_root", "127.0.0.1", "2", "8"), (host.Id, host.ParentId, host.Properties[PropertyKey.Address],
            host.Properties[PropertyKey.NumberOfProcessors], host.Properties[PropertyKey.NumberOfCores]));
        Assert.Equal("7.4", facade.ServiceInfo.Version);
    }

    [Fact]
    public void AWrongPasswordIsRefused()
    {
        using var standIn = new RestStandIn("proxmox", true, "--proxmox:user=root@pam", "--proxmox:password=Pr0x-pass");
        using var facade = new ProxmoxServiceFacade(Logger);

        var error = Assert.Throws<VirtualizationServiceFacadeException>(() => facade.Connect(standIn.Address, "root", "wrong"));

        Assert.Equal(ConnectionError.AccessDenied, error.Error);
        Assert.IsType<ProxmoxAuthenticationException>(error.InnerException);
    }
}
