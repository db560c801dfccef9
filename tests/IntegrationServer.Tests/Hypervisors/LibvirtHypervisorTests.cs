/*
 * Exercises the libvirt hypervisor client against a KVM test host. Each test wraps a KvmHost in a
 * using block and defines its domains through it, then connects with KvmHost.Connect. It compares
 * what the client reports with what shell commands run on that host report, such as /proc/meminfo,
 * virsh domstate and a file test. The tests cover reading the inventory, a refused password, power
 * changes, and deleting a running machine together with its image.
 */
using Xunit;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Libvirt;
using Daldario.Viis.Hypervisors.Libvirt.Storage;

namespace IntegrationServer.Tests.Hypervisors;

public class LibvirtHypervisorTests
{
    [Fact]
    public void ReadsTheInventoryOfTheHostAndKnowsSvmsByTheirMetadata()
    {
        using var host = new KvmHost();
        // Passing a version only for "svm-1" yields one SVM and one ordinary machine, which the
        // last assertions tell apart by SvmVersion and IsSvm.
        host.Define("svm-1", "4.1.2");
        host.Define("web");

        using var hypervisor = KvmHost.Connect();

        Assert.True(hypervisor.IsConnected);
        Assert.Equal(HypervisorType.Libvirt, hypervisor.HypervisorType);
        Assert.Equal("127.0.0.1", hypervisor.Name);
        // The expected value is in bytes: MemTotal in /proc/meminfo is in kB, so the number sed
        // extracts is multiplied by 1024, e.g. 16384 kB gives 16777216.
        Assert.Equal(1024 * long.Parse(KvmHost.Run("sed -n 's/^MemTotal: *\\([0-9]*\\) kB/\\1/p' /proc/meminfo")), hypervisor.AvailablePhysicalMemory);
        var pool = Assert.IsType<LibvirtStoragePool>(Assert.Single(hypervisor.Disks));
        Assert.Equal(("default", LibvirtStoragePoolType.DirectoryPool, $"{host.Home}/kvm-host/images"),
            (pool.Name, pool.StoragePoolType, pool.RootPath.AsString));
        Assert.True(pool.FreeSpace > 0);
        Assert.Contains(hypervisor.Networks, network => network.Name == "default");
        // Sorting by name puts "svm-1" at index 0 and "web" at index 1, whatever order the client
        // lists them in.
        var machines = hypervisor.Machines.OrderBy(machine => machine.Name).ToArray();
        Assert.Equal(new[] { "svm-1", "web" }, machines.Select(machine => machine.Name));
        Assert.Equal(new Version(4, 1, 2), machines[0].SvmVersion.Value);
        Assert.False(machines[1].IsSvm);
        Assert.Equal(VirtualMachineState.ShutOff, machines[1].State);
    }

    [Fact]
    public void AWrongPasswordFailsAsAnSshAuthenticationProblem()
    {
        using var host = new KvmHost();

        var error = Assert.Throws<DiagnosticsException>(() => KvmHost.Connect("wrong password"));

        Assert.Equal(ProblemCodes.SshConnectionAuthentificationFailed, error.Problem);
    }

    [Fact]
    public void TurnsAVmOnAndOffAndBackOn()
    {
        using var host = new KvmHost();
        host.Define("web");
        using var hypervisor = KvmHost.Connect();
        var vm = hypervisor.Machines.Single();

        // The expected state after each request is read from virsh on the host, not from the
        // client; the second TurnOn checks that a machine that was shut off can be started again.
        foreach (var (request, state) in new[] { (VirtualMachineRequest.TurnOn, "running"), (VirtualMachineRequest.TurnOff, "shut off"), (VirtualMachineRequest.TurnOn, "running") })
        {
            vm.ChangeState(request).WaitCompletion().ThrowIfFailed();
            Assert.Equal(state, KvmHost.Run("virsh domstate web", sudo: true).Trim());
        }

        Assert.Equal(VirtualMachineState.Running, vm.State);
        Assert.Equal(new[] { "127.0.0.1" }, vm.IPs);
    }

    [Fact]
    public void DeletesARunningVmWithItsImage()
    {
        using var host = new KvmHost();
        var image = $"{host.Home}/kvm-host/images/web.img";
        host.Define("web", disk: image);
        // The image gets 1000 zero bytes and the domain is started before connecting, so the
        // delete acts on a running machine that owns a real file.
        KvmHost.Run($"head -c 1000 /dev/zero > {image} && virsh start web", sudo: true);
        using var hypervisor = KvmHost.Connect();

        hypervisor.DeleteVirtualMachine(hypervisor.Machines.Single()).WaitCompletion().ThrowIfFailed();

        Assert.Empty(hypervisor.Machines);
        // The shell test prints "gone" only when the image path no longer exists; echo -n keeps a
        // newline out of the compared string.
        Assert.Equal("gone", KvmHost.Run($"[ -e {image} ] || echo -n gone", sudo: true));
    }
}
