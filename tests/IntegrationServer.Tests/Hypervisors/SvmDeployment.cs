/*
 * Holds the deployment steps the session and hypervisor tests share. Settings builds a
 * SettingsManager with everything a deployment reads, and Image writes a 3 MiB file of zeros to
 * use as the image. Run resets klconfig on the SSH test host, runs the token's steps in order,
 * stops at the first failure, finalizes and checks klconfig's log. StopAndDelete checks the
 * deployed SVM, stops it and deletes it. Callers run Run before StopAndDelete and delete the image
 * file themselves.
 */
using System.Globalization;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.ImageValidation;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Infrastructures.Model;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors;

/// <summary>
/// Deploys an SVM as Daldario.Virtualization3.Core's deploy blueprints do: their settings, then the token's steps in order. The
/// SVM's address is the SSH test host's, where klconfig answers.
/// </summary>
internal static class SvmDeployment
{
    /// <summary>
    /// The version written into the product info; StopAndDelete and the Proxmox test expect the
    /// deployed SVM to report it back.
    /// </summary>
    public static readonly Version SvmVersion = new(6, 2, 0, 200);

    public static SettingsManager Settings(string name, IVirtualNetwork network, IVirtualDisk disk, string imagePath)
    {
        var settings = new SettingsManager();
        // Order matters: SvmConfigurationSettings below reads SecurityCenterConnectionSettings,
        // SvmNameSettings and NetworkListSettings through GetSettings, so these must be registered
        // before it.
        settings.RegisterSettings(SvmConnectionSettings.CreateDefaultForConfigurationAccount(""));
        settings.RegisterSettings(new SvmNameSettings(name));
        // The product size is the image file's length; a null network gives a null network list;
        // 2048L << 20 is 2 GiB, 2147483648 bytes.
        settings.RegisterSettings(new SvmGeneralSettings(name, new ProductInfo(SvmVersion, "Light Agent", "Light Agent SVM", new FileInfo(imagePath).Length),
            network == null ? null : new[] { network }, disk, 2048L << 20));
        settings.RegisterSettings(new NetworkListSettings(new[] { new NetworkAdapterSettings(network, true, NetworkAddressingType.Dynamic) }));
        // The disk is handed over through a lambda that returns the disk given to Settings, which
        // may be null, as on OpenStack.
        settings.RegisterSettings(new ImageUploadingSettings(imagePath, new FileInfo(imagePath).Length, () => disk));
        settings.RegisterSettings(new MemoryChecksSettings(false));
        settings.RegisterSettings(new KlConfigPasswordSettings("Kl-pass1"));
        settings.RegisterSettings(SecurityCenterConnectionSettings.Create(SecurityCenterHostAddress.Create("127.0.0.1"),
            ServicePort.Create("14000"), ServicePort.Create("13000")));
        settings.RegisterSettings(new SvmConfigurationSettings(RestStandIn.Logger, settings.GetSettings<SecurityCenterConnectionSettings>(),
            new ConnectorLanguageSettings(CultureInfo.GetCultureInfo("en-US")),
            new SvmAccountSettings(new KlConfigPasswordSettings("Kl-pass1"), new RootAccountAccessSettings(false)),
            settings.GetSettings<SvmNameSettings>(), settings.GetSettings<NetworkListSettings>(), null));
        return settings;
    }

    public static string Image()
    {
        var path = Path.GetTempFileName();
        // 3 << 20 is 3145728 zero bytes.
        File.WriteAllBytes(path, new byte[3 << 20]);
        return path;
    }

    public static void Run(IDeploymentToken token, ISettingsProvider settings)
    {
        // klconfig on the SSH test host is reset before any step, and its log is read only after
        // FinalizeDeployment.
        KvmHost.ResetKlconfig();
        foreach (var step in token.DeploymentSteps)
        {
            var job = step.Run(settings).WaitCompletion();
            // Assert throws on the first failed step, so later steps and FinalizeDeployment do not
            // run; the message names the step and its exception.
            Assert.True(job.IsSucceeded(), $"{step.Name}: {job.Exception}");
        }

        // FinalizeDeployment runs only once every step has succeeded.
        token.FinalizeDeployment();
        Assert.Contains("klconfig nagent 127.0.0.1 13000 14000", KvmHost.Run("cat ~klconfig/klconfig.log", sudo: true));
    }

    /// <summary>
    /// The SVM that Run made: its version, state, address and network; then stopped by the request and
    /// deleted.
    /// </summary>
    public static void StopAndDelete(IHypervisor host, string name, string network, VirtualMachineRequest stop)
    {
        var svm = host.Machines.Single(machine => machine.Name == name);
        // The SVM must still be running at the version Settings gave it.
        Assert.Equal((SvmVersion, VirtualMachineState.Running), (svm.SvmVersion.Value, svm.State));
        Assert.Equal(new[] { "127.0.0.1" }, svm.IPs);
        Assert.Equal(new[] { network }, svm.NetworkAdapters.Select(adapter => adapter.AttachedNetwork.Name));
        Assert.True(svm.ChangeState(stop).WaitCompletion().IsSucceeded());
        // The state must be PoweredOff whichever stop request the caller chose: Shutdown on
        // Nutanix, PowerOff on OpenStack.
        Assert.Equal(VirtualMachineState.PoweredOff, svm.State);
        Assert.True(host.DeleteVirtualMachine(svm).WaitCompletion().IsSucceeded());
        Assert.DoesNotContain(host.Machines, machine => machine.Name == name);
    }
}
