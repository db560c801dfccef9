using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.Nutanix;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.Nutanix;

/// <summary>
/// A NutanixSession as Daldario.Virtualization3.Core's Infrastructure.CreateHypervisor makes it, against the Prism Element
/// stand-in.
/// </summary>
public sealed class NutanixSessionTests : IDisposable
{
    private readonly RestStandIn _prism = new("nutanix", true, "--nutanix:user=admin", "--nutanix:password=secret", "--nutanix:guestIp=127.0.0.1");

    public void Dispose() => _prism.Dispose();

    private NutanixSession Session(string password = "secret") => new(
        new VirtualInfrastructureConnectionSettings(_prism.Address, HypervisorType.Nutanix, new CredentialSettings(null, "admin", password)),
        new SshClientFactory(), RestStandIn.Logger);

    [Fact]
    public void ConnectsAndReadsTheInventory()
    {
        using var session = Session();
        session.Connect();

        var host = (IHypervisor)Assert.Single(session.ManagedHosts);
        Assert.Equal(("ahv-1", HypervisorState.Running), (host.Name, host.HypervisorState));
        Assert.Equal(new[] { "default-container", "images" }, host.Disks.Select(disk => disk.Name));
        Assert.Equal(new[] { "vlan0", "backup" }, host.Networks.Select(network => network.Name));
        var machine = Assert.Single(host.Machines);
        Assert.Equal(("db-01", VirtualMachineState.Running, false), (machine.Name, machine.State, machine.IsSvm));
    }

    [Fact]
    public void ConnectsWithADomainUserName()
    {
        using var prism = new RestStandIn("nutanix", true, "--nutanix:user=admin@corp.local", "--nutanix:password=secret", "--nutanix:guestIp=127.0.0.1");
        using var session = new NutanixSession(
            new VirtualInfrastructureConnectionSettings(prism.Address, HypervisorType.Nutanix, new CredentialSettings(null, "admin@corp.local", "secret")),
            new SshClientFactory(), RestStandIn.Logger);

        session.Connect();

        Assert.True(session.IsConnected);
    }

    [Fact]
    public void DeploysAnSvmChangesItsStateAndDeletesIt()
    {
        using var session = Session();
        session.Connect();
        var host = (IHypervisor)session.ManagedHosts.Single();
        var image = SvmDeployment.Image();

        // The SVM goes onto the first network and the first disk. ConnectsAndReadsTheInventory
        // shows these are "vlan0" and "default-container", so StopAndDelete expects "vlan0" and
        // stops the SVM with Shutdown.
        SvmDeployment.Run(host.CreateDeploymentToken(), SvmDeployment.Settings("svm-1", host.Networks[0], host.Disks[0], image));

        SvmDeployment.StopAndDelete(host, "svm-1", "vlan0", VirtualMachineRequest.Shutdown);
        File.Delete(image);
    }

    [Fact]
    public void RefusesAWrongPassword()
    {
        using var session = Session("wrong");
        // The wrong password fails in Connect as InvalidCredentials, and IsConnected stays false
        // afterward.
        Assert.Equal(ProblemCodes.InvalidCredentials, Assert.Throws<DiagnosticsException>(session.Connect).Problem);
        Assert.False(session.IsConnected);
    }
}
