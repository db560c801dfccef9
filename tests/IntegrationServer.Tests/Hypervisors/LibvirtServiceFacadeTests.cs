/*
 * Checks the old-style libvirt facade, which logs in to the KVM test host with the SSH user and
 * password from the environment. It returns a flat inventory: one Host object and VirtualMachine
 * objects tied to it through ParentId. A second facade given a wrong password must fail on Connect
 * with AccessDenied.
 */
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Libvirt;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using IntegrationServer.Tests.Ssh;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors;

public class LibvirtServiceFacadeTests
{
    [Fact]
    public void ListsTheHostAndTheUuidsAndNamesOfItsVms()
    {
        using var host = new KvmHost();
        host.Define("web");
        host.Define("svm-1", "4.1.2");
        using var facade = new LibvirtServiceFacade(KvmHost.Logger);

        facade.Connect(KvmHost.Address, SshClientTests.Env("USER"), SshClientTests.Env("PASSWORD"));

        Assert.Equal("9.0.0", facade.ServiceInfo.Version);
        var objects = facade.GetInventoryObjects();
        var hostObject = objects.Single(o => o.Type == InventoryObjectType.Host);
        // The host object's Id is expected to be the node name that uname -n prints on the test
        // host.
        Assert.Equal(KvmHost.Run("uname -n").Trim(), hostObject.Id);
        var vms = objects.Where(o => o.Type == InventoryObjectType.VirtualMachine).OrderBy(o => o.Properties[PropertyKey.Name]).ToArray();
        Assert.Equal(new[] { "svm-1", "web" }, vms.Select(vm => vm.Properties[PropertyKey.Name]));
        // After sorting, vms[1] is "web"; its Id must be the UUID that sed pulls out of that
        // domain's XML under kvm-host/domains.
        Assert.Equal(KvmHost.Run("sed -n 's:.*<uuid>\\(.*\\)</uuid>.*:\\1:p' kvm-host/domains/web.xml").Trim(), vms[1].Id);
        Assert.All(vms, vm => Assert.Equal(hostObject.Id, vm.ParentId));

        using var refused = new LibvirtServiceFacade(KvmHost.Logger);
        var error = Assert.Throws<VirtualizationServiceFacadeException>(() => refused.Connect(KvmHost.Address, SshClientTests.Env("USER"), "wrong"));
        Assert.Equal(ConnectionError.AccessDenied, error.Error);
    }
}
