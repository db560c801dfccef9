using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.VmWare;
using Daldario.Viis.Infrastructures.Model;
using IntegrationServer.Tests.Persistence;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.VmWare;

/// <summary>
/// A VCenterSession as 060's Infrastructure.CreateHypervisor makes it, against the vCenter stand-in.
/// </summary>
public sealed class VCenterSessionTests : IDisposable
{
    private readonly StandInConnection _vCenter = new("vcenter", "--vcenter:user=administrator@vsphere.local", "--vcenter:password=Vc-pass1");

    public void Dispose() => _vCenter.Dispose();

    private VCenterSession Session(string password = "Vc-pass1") => new(
        new VirtualInfrastructureConnectionSettings(ServiceAddress.Create($"127.0.0.1:{_vCenter.Address.Port}"), HypervisorType.VmWare,
            new CredentialSettings(null, "administrator@vsphere.local", password)),
        new SshClientFactory(), TestDatabase.Settings(), StandInConnection.Logger);

    [Fact]
    public void ConnectsAndReadsTheInventory()
    {
        using var session = Session();
        session.Connect();

        var host = (Host)Assert.Single(session.ManagedHosts);
        Assert.Equal("127.0.0.1", host.Name);
        Assert.Equal(HypervisorState.Online, host.HypervisorState);
        Assert.Equal(new[] { "datastore1" }, host.Disks.Select(disk => disk.Name));
        Assert.Equal(new[] { "VM Network" }, host.Networks.Select(network => network.Name));
        Assert.Equal(24L << 30, host.AvailablePhysicalMemory);
        var machines = host.Machines.ToDictionary(machine => machine.Name);
        Assert.Equal(VirtualMachineState.On, machines["web server"].State);
        Assert.False(machines["web server"].IsSvm);
        Assert.True(machines["svm-1"].IsSvm);
    }

    [Fact]
    public void RefusesAWrongPassword()
    {
        using var session = Session("wrong");
        var error = Assert.Throws<DiagnosticsException>(session.Connect);
        Assert.Equal(ProblemCodes.InvalidCredentials, error.Problem);
        Assert.False(session.IsConnected);
    }
}
