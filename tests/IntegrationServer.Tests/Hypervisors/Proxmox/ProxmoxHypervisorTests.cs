using System.IO.Compression;
using CertificateHelper.Models;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.Proxmox;
using Daldario.Viis.Hypervisors.Proxmox.Settings;
using Daldario.Viis.Hypervisors.Proxmox.Storage;
using Daldario.Virtualization.Proxmox;
using IntegrationServer.Tests.Ssh;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors.Proxmox;

/// <summary>
/// A ProxmoxHypervisor as Daldario.Virtualization3.Core creates it, against the Proxmox stand-in (the API, over HTTPS) and the
/// SSH test host (the node's shell, whose host key is trusted too; the node's LVM volumes are the
/// stand-in's files under ~/kvm-host/lvm/pve). A running machine's guest agent reports 127.0.0.2,
/// where the SSH test host answers as the SVM.
/// </summary>
public sealed class ProxmoxHypervisorTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so _host exists when the constructor
    /// reads _host.Home.
    /// </summary>
    private readonly KvmHost _host = new();
    private readonly RestStandIn _proxmox;
    private readonly string _volumes;

    public ProxmoxHypervisorTests()
    {
        _volumes = $"{_host.Home}/kvm-host/lvm/pve";
        // The ';' lets mkdir -p run whatever lvs returns; mkdir -p also succeeds when the folder
        // already exists.
        KvmHost.Run($"lvs >/dev/null; mkdir -p {_volumes}");
        _proxmox = new RestStandIn("proxmox", true, $"--proxmox:user={SshClientTests.Env("USER")}@pam",
            $"--proxmox:password={SshClientTests.Env("PASSWORD")}", "--proxmox:guestIp=127.0.0.2", $"--proxmox:volumes={_volumes}");
        _proxmox.Rules.SetRule(new SslRule("127.0.0.1:22", KvmHost.PresentedHostKey()));
    }

    public void Dispose()
    {
        _proxmox.Dispose();
        _host.Dispose();
    }

    /// <summary>
    /// A null password falls back to the environment's one. CreateConnected returns a hypervisor
    /// that is already connected, so a refused login throws from this call.
    /// </summary>
    private ProxmoxHypervisor Connect(string password = null) => ProxmoxHypervisor.CreateConnected(
        new ProxmoxConnectionSettings(_proxmox.Address, new CredentialSettings(null, SshClientTests.Env("USER"), password ?? SshClientTests.Env("PASSWORD"))),
        new SshClientFactory(), RestStandIn.Logger);

    private void CreateMachine(int id, string name, string description, string parameters = "")
    {
        using var client = new HttpProxmoxClient(_proxmox.Address.AsString, SshClientTests.Env("USER") + "@pam", SshClientTests.Env("PASSWORD"), RestStandIn.Logger);
        // The description is URL-escaped, but parameters are appended as they are and must already
        // be escaped and start with '&', e.g. "&net0=virtio%3D4A:11:22:00:00:A2,bridge%3Dvmbr1",
        // where %3D is '='.
        client.Send<string>(HttpMethod.Post, $"/nodes/pve/qemu?vmid={id}&name={name}&description={Uri.EscapeDataString(description)}{parameters}");
    }

    [Fact]
    public void ReadsTheNodesInventoryAndKnowsSvmsByTheirDescription()
    {
        // The description comes from BuildSvmTitleUsingVersion, which is what lets the hypervisor
        // recognize svm-1 as an SVM of version 4.1.2.
        CreateMachine(100, "svm-1", KvmDeploymentConstants.BuildSvmTitleUsingVersion(new Version(4, 1, 2)));
        CreateMachine(101, "web", "a web server", "&net0=virtio%3D4A:11:22:00:00:A2,bridge%3Dvmbr1");

        using var hypervisor = Connect();

        Assert.Equal((HypervisorType.Proxmox, "127.0.0.1", HypervisorState.Running), (hypervisor.HypervisorType, hypervisor.Name, hypervisor.HypervisorState));
        Assert.True(hypervisor.AvailablePhysicalMemory > 0);
        var disks = hypervisor.Disks.Cast<ProxmoxStorage>().ToDictionary(disk => disk.Name);
        // 100L << 30 is 100 GiB, 107374182400 bytes. "local-lvm" is LvmThin and can host the SVM;
        // "local" cannot.
        Assert.Equal((StorageType.LvmThin, true, 100L << 30), (disks["local-lvm"].StorageType, disks["local-lvm"].CanHostSvm(new Version(4, 1, 2)), disks["local-lvm"].FreeSpace));
        Assert.False(disks["local"].CanHostSvm(new Version(4, 1, 2)));
        Assert.Equal(new[] { "vmbr0", "vmbr1" }, hypervisor.Networks.Select(network => network.Name));
        var machines = hypervisor.Machines.OrderBy(machine => machine.Name).ToArray();
        Assert.Equal(new[] { "svm-1", "web" }, machines.Select(machine => machine.Name));
        Assert.Equal(new Version(4, 1, 2), machines[0].SvmVersion.Value);
        Assert.False(machines[1].IsSvm);
        Assert.Equal(VirtualMachineState.PoweredOff, machines[1].State);
        var adapter = Assert.Single(machines[1].NetworkAdapters);
        Assert.Equal(("vmbr1", "4A:11:22:00:00:A2"), (adapter.AttachedNetwork.Name, adapter.MacAddress.Value));
    }

    [Fact]
    public void DeploysAnSvmOntoAnLvmVolumeAndConfiguresIt()
    {
        using var hypervisor = Connect();
        // The 300,000 bytes, each 0, 1, 2 or 255, are gzipped into a temp file. The hash check
        // later compares the volume against the uncompressed bytes, so the deploy must write the
        // decompressed image onto the volume.
        var content = Random.Shared.GetItems(new byte[] { 0, 1, 2, 255 }, 300_000);
        var image = Path.GetTempFileName();
        using (var gzip = new GZipStream(File.Create(image), CompressionLevel.Fastest))
        {
            gzip.Write(content);
        }

        var token = hypervisor.CreateDeploymentToken();
        SvmDeployment.Run(token, SvmDeployment.Settings("svm-new", hypervisor.Networks.First(), hypervisor.Disks.First(disk => disk.Name == "local-lvm"), image));

        Assert.Equal(new[] { "127.0.0.2" }, token.DeploymentDetails.SvmIpAddresses);
        var svm = hypervisor.Machines.Single();
        Assert.Equal((token.DeploymentDetails.SvmId, "svm-new", VirtualMachineState.Running, SvmDeployment.SvmVersion),
            (svm.Id, svm.Name, svm.State, svm.SvmVersion.Value));
        Assert.Equal("vmbr0", Assert.Single(svm.NetworkAdapters).AttachedNetwork.Name);
        // The volume file is named vm-<id>-disk-0. head -c reads only the first content.Length
        // bytes, so anything after the written image does not count.
        Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(content)),
            KvmHost.Run($"head -c {content.Length} {_volumes}/vm-{svm.Id}-disk-0 | sha256sum").Split(' ')[0]);
        File.Delete(image);
    }

    [Fact]
    public void ChangesTheStateOfAMachineAndDeletesItWithItsVolume()
    {
        // "&virtio0=local-lvm%3A1" (%3A is ':') gives the machine a disk on local-lvm, which
        // appears as the file vm-100-disk-0.
        CreateMachine(100, "web", "a web server", "&virtio0=local-lvm%3A1");
        using var hypervisor = Connect();
        var machine = hypervisor.Machines.Single();

        // The requests run in sequence on one machine: SaveAndContinue must leave it in SaveState,
        // and Restart from PoweredOff must bring it back to Running.
        foreach (var (request, state) in new[]
                 {
                     (VirtualMachineRequest.Run, VirtualMachineState.Running),
                     (VirtualMachineRequest.SaveAndContinue, VirtualMachineState.SaveState),
                     (VirtualMachineRequest.PowerOff, VirtualMachineState.PoweredOff),
                     (VirtualMachineRequest.Restart, VirtualMachineState.Running)
                 })
        {
            // Success is checked as a null job Exception, and the state is read from the same
            // machine object after each job.
            Assert.Null(machine.ChangeState(request).WaitCompletion().Exception);
            Assert.Equal(state, machine.State);
        }

        Assert.Equal("vm-100-disk-0", KvmHost.Run($"ls {_volumes}").Trim());
        Assert.Null(hypervisor.DeleteVirtualMachine(machine).WaitCompletion().Exception);

        Assert.Empty(hypervisor.Machines);
        // An empty listing means the volume file went away together with the machine.
        Assert.Equal("", KvmHost.Run($"ls {_volumes}"));
    }

    [Fact]
    public void AWrongPasswordIsRefused()
    {
        // A refused login surfaces as an SSH authentication problem, the same code the libvirt
        // test expects.
        var error = Assert.Throws<DiagnosticsException>(() => Connect("wrong password"));

        Assert.Equal(ProblemCodes.SshConnectionAuthentificationFailed, error.Problem);
    }
}
