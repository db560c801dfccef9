using System.Security.Cryptography.X509Certificates;
using CertificateHelper;
using CertificateHelper.Models;
using Daldario.VIIS.Logging;
using HostStandIns;
using IntegrationServer.Tests.Persistence;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace IntegrationServer.Tests.Hypervisors;

/// <summary>
/// A hypervisor stand-in on 127.0.0.1 over HTTPS, whose certificate the user has accepted: a rule
/// with its thumbprint in the SSL rules, checked by the program's certificate validator.
/// </summary>
public sealed class StandInConnection : IDisposable
{
    public static readonly IComponentLogger Logger = ComponentLogger.CreateEmptyLogger();
    private readonly TestDatabase _database = new();

    public StandInConnection(string name, params string[] settings)
    {
        Server = StandInHost.Start(name, 0, settings.Append($"--{name}:https=true").ToArray());
        Address = new Uri(StandInHost.Address(Server));
        var rules = new SslRulesManager(
            new global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage(_database.SessionFactory).GetOrCreateSubStorage("Certificates"), Logger);
        rules.SetRule(new SslRule(Address.Host, Server.Services.GetRequiredService<X509Certificate2>().Thumbprint));
        HttpClientHandlerFactory.Initialize(new CertificateValidator(rules, Logger), TestDatabase.Settings(), Logger);
    }

    public WebApplication Server { get; }

    public Uri Address { get; }

    public void Dispose()
    {
        Server.DisposeAsync().AsTask().Wait();
        _database.Dispose();
    }
}
