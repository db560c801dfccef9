using CertificateGeneratorLib;
using CertificateHelper;
using CertificateHelper.Models;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using HostStandIns;
using IntegrationServer.Tests.Persistence;
using Microsoft.AspNetCore.Builder;

namespace IntegrationServer.Tests.Hypervisors;

/// <summary>
/// A stand-in of stubs/HostStandIns served over HTTPS with a certificate of 004's generator, trusted
/// as the program trusts a server: an SSL rule with its thumbprint in the rules over the main
/// database, behind HttpClientHandlerFactory.
/// </summary>
public sealed class TrustedStandIn : IDisposable
{
    private readonly TestDatabase _database = new();
    private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _ca = CertificateGenerator.GenerateCaCertificate(2048);
    private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificate;

    public TrustedStandIn(string name, params string[] settings)
    {
        _certificate = CertificateGenerator.GenerateSvmCertificate(_ca, 2048);
        App = StandInHost.Start(name, 0, _certificate, settings);
        var address = new Uri(StandInHost.Address(App));
        Address = ServiceAddress.Create($"{address.Host}:{address.Port}");
        var logger = ComponentLogger.CreateEmptyLogger();
        Rules = new SslRulesManager(
            new global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage(_database.SessionFactory).GetOrCreateSubStorage("Certificates"), logger);
        Rules.SetRule(new SslRule(Address.AsString, _certificate.Thumbprint));
        HttpClientHandlerFactory.Initialize(new CertificateValidator(Rules, logger), TestDatabase.Settings(), logger);
    }

    public WebApplication App { get; }

    public ServiceAddress Address { get; }

    public SslRulesManager Rules { get; }

    public void Dispose()
    {
        App.DisposeAsync().AsTask().Wait();
        _certificate.Dispose();
        _ca.Dispose();
        _database.Dispose();
    }
}
