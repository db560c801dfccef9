using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.FusionCompute;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.FusionCompute;

/// <summary>
/// An FcSession as Daldario.Virtualization3.Core's Infrastructure.CreateHypervisor makes it, against the FusionCompute stand-in.
/// </summary>
public sealed class FcSessionTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own server,
    /// disposed with it.
    /// </summary>
    private readonly RestStandIn _fc = new("fc", true, "--fc:user=admin", "--fc:password=secret", "--fc:guestIp=127.0.0.1");

    public void Dispose() => _fc.Dispose();

    /// <summary>
    /// The default password matches --fc:password; any other gives a refused login.
    /// </summary>
    private FcSession Session(string password = "secret") => new(
        new VirtualInfrastructureConnectionSettings(_fc.Address, HypervisorType.Fc, new CredentialSettings(null, "admin", password)),
        new SshClientFactory(), _fc.Config, RestStandIn.Logger);

    [Fact]
    public void ConnectsAndReadsTheInventory()
    {
        using var session = Session();
        session.Connect();

        var host = (IHypervisor)Assert.Single(session.ManagedHosts);
        Assert.Equal(("cna-1", HypervisorState.Running), (host.Name, host.HypervisorState));
        Assert.Equal(new[] { "datastore-1" }, host.Disks.Select(disk => disk.Name));
        Assert.Equal(new[] { "management", "storage" }, host.Networks.Select(network => network.Name));
        var machine = Assert.Single(host.Machines);
        Assert.Equal(("app-01", VirtualMachineState.Running, false), (machine.Name, machine.State, machine.IsSvm));
    }

    [Fact]
    public void DeploysAnSvmChangesItsStateAndDeletesIt()
    {
        using var session = Session();
        session.Connect();
        var host = (IHypervisor)session.ManagedHosts.Single();
        var image = SvmDeployment.Image();

        // The deployment token comes from the host, and the SVM goes onto the host's first network
        // and first disk.
        SvmDeployment.Run(host.CreateDeploymentToken(), SvmDeployment.Settings("svm-1", host.Networks[0], host.Disks[0], image));

        // Stops svm-1 and deletes it; the temporary image file is removed after.
        SvmDeployment.StopAndDelete(host, "svm-1", "management", VirtualMachineRequest.Stop);
        File.Delete(image);
    }

    [Fact]
    public void RefusesAWrongPassword()
    {
        using var session = Session("wrong");
        // A refused login surfaces as InvalidCredentials and leaves the session unconnected.
        Assert.Equal(ProblemCodes.InvalidCredentials, Assert.Throws<DiagnosticsException>(session.Connect).Problem);
        Assert.False(session.IsConnected);
    }
}
