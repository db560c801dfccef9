using System.Globalization;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.ImageValidation;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Unix.Ssh.Extensions;
using Daldario.Viis.Infrastructures.Model;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors;

/// <summary>
/// Deploys an SVM the way 060's DeploySvmBlueprint does: its settings, then the token's steps one
/// after another. The SVM is reached over SSH at 127.0.0.1 (the SSH test host's klconfig account).
/// </summary>
internal static class SvmDeployment
{
    public static readonly Version SvmVersion = new(6, 2, 0, 200);

    public static SettingsManager Settings(string name, IVirtualNetwork network, IVirtualDisk disk, string imagePath)
    {
        var settings = new SettingsManager();
        settings.RegisterSettings(SvmConnectionSettings.CreateDefaultForConfigurationAccount(""));
        settings.RegisterSettings(new SvmNameSettings(name));
        settings.RegisterSettings(new SvmGeneralSettings(name, new ProductInfo(SvmVersion, "Light Agent", "Light Agent SVM", new FileInfo(imagePath).Length),
            new[] { network }, disk, 2048L << 20));
        settings.RegisterSettings(new NetworkListSettings(new[] { new NetworkAdapterSettings(network, true, NetworkAddressingType.Dynamic) }));
        settings.RegisterSettings(new ImageUploadingSettings(imagePath, new FileInfo(imagePath).Length, () => disk));
        settings.RegisterSettings(new MemoryChecksSettings(false));
        settings.RegisterSettings(new KlConfigPasswordSettings("Kl-pass1"));
        settings.RegisterSettings(SecurityCenterConnectionSettings.Create(SecurityCenterHostAddress.Create("127.0.0.1"),
            ServicePort.Create("14000"), ServicePort.Create("13000")));
        settings.RegisterSettings(new SvmConfigurationSettings(StandInConnection.Logger, settings.GetSettings<SecurityCenterConnectionSettings>(),
            new ConnectorLanguageSettings(CultureInfo.GetCultureInfo("en-US")),
            new SvmAccountSettings(new KlConfigPasswordSettings("Kl-pass1"), new RootAccountAccessSettings(false)),
            settings.GetSettings<SvmNameSettings>(), settings.GetSettings<NetworkListSettings>(), null));
        return settings;
    }

    public static void Run(IDeploymentToken token, ISettingsProvider settings)
    {
        // A new SVM's configuration account has no password yet: the stand-in SVM (the SSH test
        // host's klconfig account, whose password the configuration sets) is brought back to that.
        using (var client = Ssh.SshClientTests.Connect())
        {
            client.GetCommandResultOrThrow("passwd -d klconfig", executeThroughSudo: true);
        }

        foreach (var step in token.DeploymentSteps)
        {
            var job = step.Run(settings).WaitCompletion();
            Assert.True(job.IsSucceeded(), $"{step.Name}: {job.Exception}");
        }

        token.FinalizeDeployment();
    }
}
