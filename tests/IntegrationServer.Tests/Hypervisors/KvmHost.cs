using Xunit;
using CertificateHelper;
using CertificateHelper.Models;
using Daldario.Unix.Ssh.Extensions;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Libvirt;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using IntegrationServer.Tests.Service;
using IntegrationServer.Tests.Ssh;

namespace IntegrationServer.Tests.Hypervisors;

/// <summary>
/// The SSH test host as a KVM host (stubs/ssh-host: virsh, ip, mount ... keeping their state in
/// ~/kvm-host of the test account). Its host key is trusted as the program trusts one: the key the
/// host presents is stored as a rule of the service's SSL rules, behind the certificate validator that its start
/// hands HttpClientHandlerFactory.
/// </summary>
internal sealed class KvmHost : IDisposable
{
    private readonly ServiceTestHost _service = new ServiceTestHost().Start();

    public KvmHost()
    {
        _service.Get<SslRulesManager>().SetRule(new SslRule(SshClientTests.Env("HOST"), PresentedHostKey()));
        Home = Run("echo -n $HOME");
        Run($"rm -rf {Home}/kvm-host", sudo: true);
        ResetKlconfig();
    }

    public static IComponentLogger Logger { get; } = ComponentLogger.CreateEmptyLogger();

    public string Home { get; }

    public static ServiceAddress Address => ServiceAddress.Create($"{SshClientTests.Env("HOST")}:{SshClientTests.Env("PORT")}");

    public static LibvirtHypervisor Connect(string password = null) => LibvirtHypervisor.CreateConnected(
        new LibvirtConnectionSettings(Address, new CredentialSettings(null, SshClientTests.Env("USER"), password ?? SshClientTests.Env("PASSWORD"))),
        new SshClientFactory(), Logger);

    public static string Run(string command, bool sudo = false)
    {
        using var client = SshClientTests.Connect();
        return client.GetCommandResultOrThrow(command, sudo);
    }

    /// <summary>
    /// The klconfig account starts without a password, as a new SVM's does, and with no log of the
    /// configuration klconfig was given.
    /// </summary>
    public static void ResetKlconfig() => Run("rm -f ~klconfig/klconfig.log; passwd -d klconfig >/dev/null", sudo: true);

    /// <summary>
    /// Defines a domain on the stand-in host; an SVM carries its version in the libvirt metadata.
    /// </summary>
    public void Define(string name, string svmVersion = null, string disk = "/dev/null")
    {
        var metadata = svmVersion == null ? "" :
            $"<metadata><svm:version xmlns:svm='urn:daldario:virtualization-light-agent:svm'>{svmVersion}</svm:version></metadata>";
        Run($"printf '%s\\n' \"<domain type='kvm'>\" \"  <name>{name}</name>\" \"{metadata}\" \"  <devices>\" \"    <disk type='file'>\" " +
            $"\"      <source file='{disk}'/>\" \"    </disk>\" \"    <interface type='network'>\" \"      <source network='default'/>\" " +
            $"\"    </interface>\" \"  </devices>\" '</domain>' > {name}.xml");
        Run($"virsh define {Home}/{name}.xml", sudo: true);
    }

    internal static string PresentedHostKey()
    {
        string fingerprint = null;
        using var client = new Renci.SshNet.SshClient(SshClientTests.Env("HOST"), int.Parse(SshClientTests.Env("PORT")), "fake", "");
        client.HostKeyReceived += (_, e) =>
        {
            fingerprint = e.FingerPrintSHA256;
            e.CanTrust = false;
        };
        Assert.ThrowsAny<Exception>(() => client.Connect());
        return fingerprint;
    }

    public void Dispose() => _service.Dispose();
}
