/*
 * Drives VmsSession against a RestStandIn server in "vms" mode over HTTPS, with a KvmHost for
 * commands run on the node. The fields give each test a fresh server and host, and Dispose
 * disposes both. CreateMachine uses VmsApiClient, outside any session, to put a stopped machine on
 * node 1 before Connect reads the inventory. The tests read nodes and their machines, deploy an
 * SVM with a static address, step a machine through power states and delete it, and refuse a bad
 * password.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.ImageValidation;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Virtuozzo;
using IntegrationServer.Tests.Ssh;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.Virtuozzo;

/// <summary>
/// A VmsSession as Daldario.Virtualization3.Core creates it, against the VMS stand-in (over HTTPS). Its node is the SSH test
/// host at 127.0.0.2, where the stand-in lets the deployment's temporary key log in as root
/// (VIIS_TEST_SSH_ROOT_KEYS) and where a deployed machine answers SSH once klconfig, run through the
/// guest tools, has given it that address.
/// </summary>
public sealed class VmsSessionTests : IDisposable
{
    private readonly KvmHost _host = new();
    /// <summary>
    /// The server reports its node at the SSH test host's address and writes root keys to the file
    /// named by the ROOT_KEYS environment setting, so the deployment's temporary key can log in
    /// there.
    /// </summary>
    private readonly RestStandIn _vms = new("vms", true, "--vms:user=admin", "--vms:password=Vms-pass", "--vms:address=127.0.0.2",
        $"--vms:authorizedKeys={SshClientTests.Env("ROOT_KEYS")}");

    public void Dispose()
    {
        _vms.Dispose();
        _host.Dispose();
    }

    /// <summary>
    /// Builds and connects a session as admin. A wrong password makes Connect throw out of this
    /// method, so no session is returned for AWrongPasswordIsRefused to dispose.
    /// </summary>
    private VmsSession Connect(string password = "Vms-pass")
    {
        var session = new VmsSession(new VirtualInfrastructureConnectionSettings(_vms.Address, HypervisorType.Vms, new CredentialSettings(null, "admin", password)),
            new SshClientFactory(), RestStandIn.Logger);
        session.Connect();
        return session;
    }

    /// <summary>
    /// A stopped SVM with its hard disk, made through the management service.
    /// </summary>
    private void CreateMachine(string name)
    {
        // Each async call is blocked on so that this helper stays synchronous; the client is
        // disposed when the helper returns.
        using var client = new VmsApiClient(_vms.Address, "admin", "Vms-pass", RestStandIn.Logger);
        client.AuthorizeAsync().GetAwaiter().GetResult();
        // Creates the machine on node "1" with 512 << 20 bytes (512 MiB) of memory; its
        // ProductInfo version 1.0 is what the first test reads back as SvmVersion.
        var vm = client.CreateVmAsync("1", new SvmGeneralSettings(name, new ProductInfo(new Version(1, 0), name, name, 0), null, null, 512L << 20))
            .GetAwaiter().GetResult().Result;
        // The disk is added after the machine because its path under /vz/vmprivate is built from
        // the Uuid that CreateVmAsync returned.
        client.AddHardDiskAsync(vm.VmId, new UnixPath($"/vz/vmprivate/{vm.Uuid}/harddisk.hdd")).GetAwaiter().GetResult();
    }

    [Fact]
    public void ReadsTheNodesAndTheirInventoryAndKnowsSvmsByTheirDescription()
    {
        CreateMachine("svm-1");
        using var session = Connect();
        // The server has a single node, and the session models it as a VmsHost.
        var host = Assert.IsType<VmsHost>(Assert.Single(session.ManagedHosts));

        Assert.Equal(("1", "node1", 1, HypervisorState.Running, HypervisorType.Vms), (host.Id, host.Name, host.ClusterId, host.HypervisorState, host.HypervisorType));
        // 16L << 30 is 16 GiB.
        Assert.Equal(16L << 30, host.AvailablePhysicalMemory);
        Assert.Equal("vstorage1", Assert.Single(host.Disks).Name);
        Assert.Equal(new[] { "Public", "Private" }, host.Networks.Select(network => network.Name));
        var svm = Assert.Single(host.Machines);
        // The machine made by CreateMachine is stopped and carries the 1.0 version from its
        // ProductInfo.
        Assert.Equal(("svm-1", VirtualMachineState.Off, new Version(1, 0)), (svm.Name, svm.State, svm.SvmVersion.Value));
        Assert.Equal(new[] { "svm-1" }, host.ClusterWideVmNames);
    }

    [Fact]
    public void DeploysAnSvmWithAStaticAddressSetThroughTheGuestTools()
    {
        using var session = Connect();
        var host = (VmsHost)session.ManagedHosts.Single();
        var image = SvmDeployment.Image();
        // The static address and DNS server are registered on top of the common SVM settings. The
        // static address is the node's SSH address, so once the guest tools apply it, the deployed
        // machine answers SSH.
        var settings = SvmDeployment.Settings("svm-new", host.Networks.First(), host.Disks.Single(), image)
            .RegisterSettings(new NetworkListSettings(new[]
            {
                new NetworkAdapterSettings(host.Networks.First(), true, NetworkAddressingType.Static, new StaticIpAddressSettings("127.0.0.2", "255.0.0.0", null))
            }))
            .RegisterSettings(new DnsServerSettings(System.Net.IPAddress.Parse("192.0.2.53"), Array.Empty<System.Net.IPAddress>()));
        // The token ties the deployment to this host; its DeploymentDetails hold the new machine's
        // id and addresses after Run.
        var token = host.CreateDeploymentToken();
        try
        {
            SvmDeployment.Run(token, settings);

            Assert.Equal(new[] { "127.0.0.2" }, token.DeploymentDetails.SvmIpAddresses);
            var svm = Assert.IsType<VmsVirtualMachine>(host.Machines.Single());
            Assert.Equal((token.DeploymentDetails.SvmId, "svm-new", VirtualMachineState.Running, SvmDeployment.SvmVersion),
                (svm.Id, svm.Name, svm.State, svm.SvmVersion.Value));
            Assert.Equal("Public", Assert.Single(svm.NetworkAdapters).AttachedNetwork.Name);
            // The disk on the node must hash, via sha256sum's first field, to the image file's
            // lowercase hex SHA-256, which shows the image was copied byte for byte.
            Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(image))),
                KvmHost.Run($"sha256sum /vz/vmprivate/{svm.Uuid}/harddisk.hdd", sudo: true).Split(' ')[0]);
            // The root keys file must be empty after deployment, which shows the temporary key was
            // removed.
            Assert.Equal("", KvmHost.Run($"cat {SshClientTests.Env("ROOT_KEYS")}", sudo: true));
        }
        finally
        {
            // Cleanup runs even when an assertion fails.
            File.Delete(image);
            // Deletes every UUID-shaped machine directory, then removes /vz/vmprivate and its
            // parents if they are empty; the trailing true makes the command succeed either way.
            KvmHost.Run("rm -rf /vz/vmprivate/*-*-*-*-*; rmdir -p /vz/vmprivate 2>/dev/null; true", sudo: true);
        }
    }

    [Fact]
    public void ChangesTheStateOfAMachineRefusesAnImpossibleChangeAndDeletesIt()
    {
        CreateMachine("web");
        using var session = Connect();
        var host = (VmsHost)session.ManagedHosts.Single();
        var machine = host.Machines.Single();

        // Each request is followed by a check of the state it must reach; going On twice checks
        // that On works both from Off and from Paused.
        foreach (var (request, state) in new[]
                 {
                     (VirtualMachineRequest.On, VirtualMachineState.Running),
                     (VirtualMachineRequest.Pause, VirtualMachineState.Paused),
                     (VirtualMachineRequest.On, VirtualMachineState.Running),
                     (VirtualMachineRequest.Off, VirtualMachineState.Off)
                 })
        {
            // A successful change finishes with a null Exception on the completed job, and
            // machine.State shows the new state at once.
            Assert.Null(machine.ChangeState(request).WaitCompletion().Exception);
            Assert.Equal(state, machine.State);
        }

        // Reset on a machine that is now off fails, and the failure comes back as a JobException
        // on the finished job rather than being thrown.
        Assert.IsType<JobException>(machine.ChangeState(VirtualMachineRequest.Reset).WaitCompletion().Exception);
        Assert.Null(host.DeleteVirtualMachine(machine).WaitCompletion().Exception);
        Assert.Empty(host.Machines);
    }

    [Fact]
    public void AWrongPasswordIsRefused()
    {
        // A bad password surfaces as VmsException from the Virtuozzo client library, thrown out of
        // Connect.
        var error = Assert.Throws<Daldario.Virtualization.Virtuozzo.VmsException>(() => Connect("wrong"));

        // Code holds the service's own error name.
        Assert.Equal("UserUnauthorized", error.Code);
    }
}
