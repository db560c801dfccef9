/*
 * Tests XenHypervisor against a RestStandIn server in "xen" mode, created fresh for each test and
 * disposed after it. Hypervisor builds an unconnected instance as root with the password it is
 * given. The tests read the inventory, and deploy an SVM from a random image file, then turn it
 * off and delete it. They also refuse a bad password, and check that a deletion holds and that the
 * remaining machines come back after Disconnect and Connect.
 */
using System.Security.Cryptography;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.Xen;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.Xen;

/// <summary>
/// A XenHypervisor as Daldario.Virtualization3.Core's Infrastructure.CreateHypervisor makes it, against the XenServer
/// stand-in through the XenAPI replacement.
/// </summary>
public sealed class XenHypervisorTests : IDisposable
{
    private readonly RestStandIn _xen = new("xen", true, "--xen:user=root", "--xen:password=Xen-pass1");

    public void Dispose() => _xen.Dispose();

    private XenHypervisor Hypervisor(string password = "Xen-pass1") => new(
        new VirtualInfrastructureConnectionSettings(_xen.Address, HypervisorType.Xen, new CredentialSettings(null, "root", password)),
        new SshClientFactory(), RestStandIn.Logger);

    [Fact]
    public void ConnectsAndReadsTheInventory()
    {
        using var hypervisor = Hypervisor();
        hypervisor.Connect();

        Assert.Equal(HypervisorState.Running, hypervisor.HypervisorState);
        // Disks keep the server's order, so Disks.First() below picks "NFS storage".
        Assert.Equal(new[] { "NFS storage", "Local storage" }, hypervisor.Disks.Select(disk => disk.Name));
        Assert.Equal(new[] { "Network 0" }, hypervisor.Networks.Select(network => network.Name));
        // 16L << 30 is 16 GiB.
        Assert.Equal(16L << 30, hypervisor.AvailablePhysicalMemory);
        var machines = hypervisor.Machines.ToDictionary(machine => machine.Name);
        Assert.Equal(new[] { "svm-1", "web server" }, machines.Keys.Order());
        Assert.Equal(VirtualMachineState.On, machines["web server"].State);
        Assert.False(machines["web server"].IsSvm);
        Assert.Equal(new Version(6, 2, 0, 100), machines["svm-1"].SvmVersion.Value);
    }

    [Fact]
    public void DeploysAnSvmChangesItsStateAndDeletesIt()
    {
        using var hypervisor = Hypervisor();
        hypervisor.Connect();
        // The image is only 200,000 random bytes in a temporary file; its content is not checked
        // here.
        var image = Path.GetTempFileName();
        File.WriteAllBytes(image, RandomNumberGenerator.GetBytes(200_000));

        // Deploys svm-2 onto the first storage and the single network.
        SvmDeployment.Run(hypervisor.CreateDeploymentToken(), SvmDeployment.Settings("svm-2", hypervisor.Networks.Single(), hypervisor.Disks.First(), image));

        var svm = hypervisor.Machines.Single(machine => machine.Name == "svm-2");
        Assert.Equal(SvmDeployment.SvmVersion, svm.SvmVersion.Value);
        Assert.Equal(VirtualMachineState.On, svm.State);
        Assert.Equal(new[] { "Network 0" }, svm.NetworkAdapters.Select(adapter => adapter.AttachedNetwork.Name));
        Assert.Equal(new[] { "127.0.0.1" }, svm.IPs);

        // TurnOff finishes with the machine Off, and the state shows it at once.
        Assert.True(svm.ChangeState(VirtualMachineRequest.TurnOff).WaitCompletion().IsSucceeded());
        Assert.Equal(VirtualMachineState.Off, svm.State);
        Assert.True(hypervisor.DeleteVirtualMachine(svm).WaitCompletion().IsSucceeded());
        // A second, fresh connection shows that the deletion is held by the server, not just by
        // the first instance's list.
        using var reconnected = Hypervisor();
        reconnected.Connect();
        Assert.DoesNotContain(reconnected.Machines, machine => machine.Name == "svm-2");
        File.Delete(image);
    }

    [Fact]
    public void RefusesAWrongPassword()
    {
        using var hypervisor = Hypervisor("wrong");
        // A bad password surfaces as a DiagnosticsException with the Xen login problem code, and
        // the hypervisor stays disconnected.
        Assert.Equal(ProblemCodes.XenIncorrectLoginOrPassword, Assert.Throws<DiagnosticsException>(hypervisor.Connect).Problem);
        Assert.False(hypervisor.IsConnected);
    }

    [Fact]
    public void MachinesFollowADeletionAndAReconnect()
    {
        using var hypervisor = Hypervisor();
        hypervisor.Connect();
        // The deletion shows in Machines on the same connection straight away.
        Assert.True(hypervisor.DeleteVirtualMachine(hypervisor.Machines.Single(machine => machine.Name == "svm-1")).WaitCompletion().IsSucceeded());
        Assert.DoesNotContain(hypervisor.Machines, machine => machine.Name == "svm-1");

        // Disconnect followed by Connect reads the inventory again; the remaining machine comes
        // back with its state.
        hypervisor.Disconnect();
        hypervisor.Connect();
        Assert.Equal(VirtualMachineState.On, hypervisor.Machines.Single(machine => machine.Name == "web server").State);
    }
}
