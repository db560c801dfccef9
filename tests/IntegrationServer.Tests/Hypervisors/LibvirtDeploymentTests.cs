/*
 * Deploys an SVM to the SSH test host acting as a KVM host: it gzips random data as the image,
 * registers the deploy settings, runs each deployment step in turn and finalizes. It then checks
 * the machine libvirt reports, the uploaded image, the guest actions script kept for the image and
 * the klconfig commands the SVM received.
 */
using System.Globalization;
using System.IO.Compression;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.ImageValidation;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Infrastructures.Model;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors;

public class LibvirtDeploymentTests
{
    /// <summary>
    /// The settings are registered as the program's deploy task registers them. The stand-in SVM is
    /// the SSH test host with its klconfig account, which has no password until klconfig sets one.
    /// </summary>
    [Fact]
    public void DeploysAnSvmFromAGzippedImageAndConfiguresItWithKlconfig()
    {
        using var host = new KvmHost();
        using var hypervisor = KvmHost.Connect();
        var image = Path.Combine(Directory.CreateTempSubdirectory("svm-").FullName, "svm.img.gz");
        // Random bytes hardly compress, so the upload is about as large as the image; the
        // uncompressed length is the size given to ProductInfo and ImageUploadingSettings.
        var content = new byte[300_000];
        Random.Shared.NextBytes(content);
        // Disposing the GZipStream writes its last block before anything reads the file.
        using (var gzip = new GZipStream(File.Create(image), CompressionLevel.Fastest))
        {
            gzip.Write(content);
        }

        var disk = hypervisor.Disks.Single();
        var network = hypervisor.Networks.Single(n => n.Name == "default");
        var networks = new NetworkListSettings(new[] { new NetworkAdapterSettings(network, true, NetworkAddressingType.Dynamic) });
        var ksc = SecurityCenterConnectionSettings.Create(TryCreateKsc("ksc.example"), ServicePort.Create(14000), ServicePort.Create(13000));
        // 512L << 20 is 536 870 912, that is 512 MiB.
        var settings = new SettingsManager()
            .RegisterSettings(SvmConnectionSettings.CreateDefaultForConfigurationAccount(""))
            .RegisterSettings(new SvmNameSettings("svm-new"))
            .RegisterSettings(new SvmGeneralSettings("svm-new", new ProductInfo(new Version(4, 1, 2), "Light Agent", "Light Agent SVM - 4.1.2", content.Length),
                new[] { network }, disk, 512L << 20))
            .RegisterSettings(networks)
            .RegisterSettings(new ImageUploadingSettings(image, content.Length, () => disk))
            .RegisterSettings(new MemoryChecksSettings(false))
            .RegisterSettings(new KlConfigPasswordSettings("N3w-secret"))
            .RegisterSettings(ksc);
        // Registered separately because it takes the SvmNameSettings instance out of the manager,
        // which must already hold it.
        settings.RegisterSettings(new SvmConfigurationSettings(KvmHost.Logger, ksc, new ConnectorLanguageSettings(CultureInfo.GetCultureInfo("en-US")),
            new SvmAccountSettings(new KlConfigPasswordSettings("N3w-secret"), new RootAccountAccessSettings(false)),
            settings.GetSettings<SvmNameSettings>(), networks, null));

        var token = hypervisor.CreateDeploymentToken();
        // Steps run in the token's order, and each is waited for and thrown on failure before the
        // next starts.
        foreach (var step in token.DeploymentSteps)
        {
            step.Run(settings).WaitCompletion().ThrowIfFailed();
        }

        var details = token.DeploymentDetails;
        token.FinalizeDeployment();

        Assert.Equal(new[] { "127.0.0.1" }, details.SvmIpAddresses);
        var svm = hypervisor.Machines.Single();
        Assert.Equal((details.SvmId, "svm-new", VirtualMachineState.Running, new Version(4, 1, 2)), (svm.Id, svm.Name, svm.State, svm.SvmVersion.Value));
        Assert.Equal("running", KvmHost.Run("virsh domstate svm-new", sudo: true).Trim());
        // The hash of the uncompressed bytes must match, so the image was stored decompressed and
        // without its .gz name; sha256sum prints the hash before the path.
        var imagePath = $"{host.Home}/kvm-host/images/svm.img";
        Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(content)),
            KvmHost.Run($"sha256sum {imagePath}", sudo: true).Split(' ')[0]);
        // The folder is named by the image path with each '/' made '_', so
        // /h/kvm-host/images/svm.img gives _h_kvm-host_images_svm.img.
        Assert.Contains("ping -c 5 127.0.0.1", KvmHost.Run(
            $"cat {host.Home}/kvm-host/image-files/{imagePath.Replace('/', '_')}/var/opt/daldario/la/patches/default_patch_index/bin/kvm_guest_actions.sh",
            sudo: true));
        // The ports appear in reverse of the order they were passed in: the second, 13000, comes
        // before 14000.
        Assert.Contains(
            "klconfig passwd klconfig\nklconfig dhcp eth0 primary\nklconfig permit_root_login no\nklconfig nagent ksc.example 13000 14000\n" +
            "klconfig service sshd restart\nklconfig service network restart\n",
            KvmHost.Run("cat ~klconfig/klconfig.log", sudo: true));
    }

    private static SecurityCenterHostAddress TryCreateKsc(string address)
    {
        Assert.True(SecurityCenterHostAddress.TryCreate(address, out var kscAddress));
        return kscAddress;
    }
}
