using System.Security.Cryptography.X509Certificates;
using CertificateGeneratorLib;
using CertificateHelper;
using CertificateHelper.Models;
using Configuration;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using HostStandIns;
using IntegrationServer.Tests.Persistence;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;

namespace IntegrationServer.Tests.Hypervisors;

/// <summary>
/// A stand-in of stubs/HostStandIns started in-process on 127.0.0.1, over HTTPS with a generated
/// certificate that the program's certificate rules trust (as a user's rule would), and the settings
/// and certificate validator that the program hands its hypervisor clients.
/// </summary>
public sealed class RestStandIn : IDisposable
{
    public static readonly IComponentLogger Logger = ComponentLogger.CreateEmptyLogger();

    private readonly X509Certificate2 _ca = CertificateGenerator.GenerateCaCertificate(2048);
    private readonly X509Certificate2 _certificate;
    private readonly TestDatabase _database = new();

    public RestStandIn(string name, bool https, params string[] settings)
    {
        _certificate = CertificateGenerator.GenerateSvmCertificate(_ca, 2048);
        App = StandInHost.Start(name, 0, https ? _certificate : null, settings);
        Rules = new SslRulesManager(
            new global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage(_database.SessionFactory).GetOrCreateSubStorage("Certificates"), Logger);
        Rules.SetRule(new SslRule("127.0.0.1", _certificate.Thumbprint));
        Validator = new CertificateValidator(Rules, Logger);
        HttpClientHandlerFactory.Initialize(Validator, Config, Logger);
    }

    public WebApplication App { get; }

    public ServiceAddress Address => ServiceAddress.Create(new Uri(StandInHost.Address(App)).Authority);

    public CertificateValidator Validator { get; }

    public SslRulesManager Rules { get; }

    public ConfigDataProvider Config { get; } = new(new ConfigReader(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
    {
        ["Db:MainDatabasePath"] = "/tmp/main.db", ["Db:ProtectionPeriodsDatabasePath"] = "/tmp/periods.db",
        ["Multitenancy:ProtectionPeriodsReportsFolderPath"] = "/tmp/reports", ["Deployment:SvmImagesFolderPath"] = "/tmp/images",
        ["Logging:NLog:targets:ServiceLog:fileName"] = "/tmp/s.log", ["Logging:NLog:targets:SvmManagementLog:fileName"] = "/tmp/m.log",
        ["HypervisorSpecificSettings:Openstack:StandardAlgorithmSvmLocality"] = "Project",
        ["HypervisorSpecificSettings:Openstack:KeystoneApiVersion"] = "v3"
    }).Build(), Logger), Logger);

    public void Dispose()
    {
        App.DisposeAsync().AsTask().Wait();
        _database.Dispose();
        _certificate.Dispose();
        _ca.Dispose();
    }
}
