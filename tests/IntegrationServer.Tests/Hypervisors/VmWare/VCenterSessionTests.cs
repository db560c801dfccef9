/*
 * Exercises VCenterSession against a RestStandIn server in "vcenter" mode over HTTPS; each test
 * gets a fresh server, disposed afterwards. The static Session helper builds an unconnected
 * session for any user and password. It can also take a host name that replaces the address while
 * keeping the port, and VmWareServiceFacadeTests reuses it. The tests read the one host's disks,
 * networks, memory and machines, and deploy an SVM from an Ova image, then shut it down and delete
 * it. They also check the errors for a bad password, an unaccepted host name and a duplicate
 * machine name, and check that ObjectStateMonitor reports a property once and then times out.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.VmWare;
using Daldario.Viis.Hypervisors.VmWare.Settings;
using Daldario.Viis.Infrastructures.Model;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.VmWare;

/// <summary>
/// A VCenterSession as Daldario.Virtualization3.Core's Infrastructure.CreateHypervisor makes it, against the vCenter stand-in.
/// </summary>
public sealed class VCenterSessionTests : IDisposable
{
    private readonly RestStandIn _vCenter = new("vcenter", true, "--vcenter:user=administrator@vsphere.local", "--vcenter:password=Vc-pass1");

    public void Dispose() => _vCenter.Dispose();

    /// <summary>
    /// With a host given, only the host name changes, so the same server is reached under another
    /// name; the server's Config is handed to the session as well.
    /// </summary>
    internal static VCenterSession Session(RestStandIn vCenter, string user, string password, string host = null) => new(
        new VirtualInfrastructureConnectionSettings(host == null ? vCenter.Address : new ServiceAddress(new HostAddress(host), vCenter.Address.Port),
            HypervisorType.VmWare, new CredentialSettings(null, user, password)),
        new SshClientFactory(), vCenter.Config, RestStandIn.Logger);

    private VCenterSession Session(string password = "Vc-pass1") => Session(_vCenter, "administrator@vsphere.local", password);

    [Fact]
    public void ConnectsAndReadsTheInventory()
    {
        using var session = Session();
        session.Connect();

        // The server has one host, and the session models it as Host.
        var host = (Host)Assert.Single(session.ManagedHosts);
        Assert.Equal("127.0.0.1", host.Name);
        Assert.Equal(HypervisorState.Online, host.HypervisorState);
        Assert.Equal(new[] { "datastore1" }, host.Disks.Select(disk => disk.Name));
        Assert.Equal(new[] { "VM Network" }, host.Networks.Select(network => network.Name));
        // 24L << 30 is 24 GiB.
        Assert.Equal(24L << 30, host.AvailablePhysicalMemory);
        var machines = host.Machines.ToDictionary(machine => machine.Name);
        Assert.Equal(VirtualMachineState.On, machines["web server"].State);
        Assert.False(machines["web server"].IsSvm);
        // The session tells an SVM apart from an ordinary machine, and the server holds one of
        // each.
        Assert.True(machines["svm-1"].IsSvm);
    }

    [Fact]
    public void DeploysAnSvmChangesItsStateAndDeletesIt()
    {
        using var session = Session();
        session.Connect();
        var host = (Host)session.ManagedHosts.Single();
        // The OVA gets its own temporary folder, which is deleted at the end of the test.
        var folder = Directory.CreateTempSubdirectory("viis-ova-").FullName;
        // Thick provisioning is registered on top of the shared SVM settings.
        var settings = SvmDeployment.Settings("svm-2", host.Networks.Single(), host.Disks.Single(), Ova.Create(folder))
            .RegisterSettings(new DiskProvisioningSettings(DiskProvisioningPolicy.Thick));

        SvmDeployment.Run(host.CreateDeploymentToken(), settings);

        var svm = (VirtualMachine)host.Machines.Single(machine => machine.Name == "svm-2");
        Assert.Equal(SvmDeployment.SvmVersion, svm.SvmVersion.Value);
        Assert.Equal(VirtualMachineState.On, svm.State);
        // Memory is read in megabytes from the VIM configuration object of the created machine.
        Assert.Equal(2048, svm.ConfigInfo.hardware.memoryMB);
        Assert.Equal(new[] { "VM Network" }, svm.NetworkAdapters.Select(adapter => adapter.AttachedNetwork.Name));
        Assert.Equal(new[] { "127.0.0.1" }, svm.IPs);

        // ShutDown finishes with the machine Off, and the state shows it at once.
        Assert.True(svm.ChangeState(VirtualMachineRequest.ShutDown).WaitCompletion().IsSucceeded());
        Assert.Equal(VirtualMachineState.Off, svm.State);
        Assert.True(host.DeleteVirtualMachine(svm).WaitCompletion().IsSucceeded());
        Assert.DoesNotContain(host.Machines, machine => machine.Name == "svm-2");
        Directory.Delete(folder, true);
    }

    [Fact]
    public void RefusesAWrongPasswordAnUntrustedCertificateAndADuplicateName()
    {
        using var refused = Session("wrong");
        // A bad password surfaces as a DiagnosticsException with InvalidCredentials, and the
        // session stays disconnected.
        Assert.Equal(ProblemCodes.InvalidCredentials, Assert.Throws<DiagnosticsException>(refused.Connect).Problem);
        Assert.False(refused.IsConnected);
        // Same server and port, reached as localhost; Connect refuses it with NotSafeConnection.
        using var untrusted = Session(_vCenter, "administrator@vsphere.local", "Vc-pass1", "localhost");
        Assert.Equal(ProblemCodes.NotSafeConnection, Assert.Throws<DiagnosticsException>(untrusted.Connect).Problem);

        using var session = Session();
        session.Connect();
        var host = (Host)session.ManagedHosts.Single();
        var folder = Directory.CreateTempSubdirectory("viis-ova-").FullName;
        var settings = SvmDeployment.Settings("svm-1", host.Networks.Single(), host.Disks.Single(), Ova.Create(folder))
            .RegisterSettings(new DiskProvisioningSettings(DiskProvisioningPolicy.Thick));
        // Runs only the first deployment step; svm-1 already exists on the server, so the step
        // fails, and the failure is carried on the finished job instead of being thrown.
        var job = host.CreateDeploymentToken().DeploymentSteps.First().Run(settings).WaitCompletion();
        Assert.Equal(ProblemCodes.DuplicateNameOfVirtualMachineInVirtualInfrastructure, ((DiagnosticsException)job.Exception).Problem);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void AMonitorReportsTheStateOnceAndThenWaitsForAChange()
    {
        using var session = Session();
        session.Connect();
        var host = (Host)session.ManagedHosts.Single();
        // Watches only the name property of the host's HostSystem object.
        using var monitor = new ObjectStateMonitor(host.Session, host.ManagedObjectReference,
            new VimApi.PropertySpec { type = "HostSystem", pathSet = new[] { "name" } });

        // The first wait returns true with the current value already marked as changed.
        Assert.True(monitor.WaitForChanges(1));
        Assert.Equal("127.0.0.1", monitor.GetChangedProperty<string>("name"));
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // Nothing changes afterwards, so the second wait returns false.
        Assert.False(monitor.WaitForChanges(1));
        // The 500 ms lower bound shows that the call waited instead of returning at once; the 10 s
        // upper bound shows that it still ends.
        Assert.InRange(watch.Elapsed, TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(10));
    }
}
