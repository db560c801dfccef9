using System.Security.Cryptography.X509Certificates;
using CertificateHelper;
using CertificateHelper.Models;
using Daldario.VIIS.Logging;
using HostStandIns;
using IntegrationServer.Tests.Service;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace IntegrationServer.Tests.Hypervisors;

/// <summary>
/// A hypervisor stand-in on 127.0.0.1 over HTTPS, whose certificate the user has accepted: a rule
/// with its thumbprint in the SSL rules of the service, whose start hands its certificate validator to
/// HttpClientHandlerFactory.
/// </summary>
public sealed class StandInConnection : IDisposable
{
    public static readonly IComponentLogger Logger = ComponentLogger.CreateEmptyLogger();
    private readonly ServiceTestHost _service = new ServiceTestHost().Start();

    public StandInConnection(string name, params string[] settings)
    {
        Server = StandInHost.Start(name, 0, settings.Append($"--{name}:https=true").ToArray());
        Address = new Uri(StandInHost.Address(Server));
        _service.Get<SslRulesManager>().SetRule(new SslRule(Address.Host, Server.Services.GetRequiredService<X509Certificate2>().Thumbprint));
    }

    public WebApplication Server { get; }

    public Uri Address { get; }

    public void Dispose()
    {
        Server.DisposeAsync().AsTask().Wait();
        _service.Dispose();
    }
}
