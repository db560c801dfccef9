using System.Security.Cryptography.X509Certificates;
using CertificateHelper;
using CertificateHelper.Interfaces;
using CertificateHelper.Models;
using Configuration;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using HostStandIns;
using IntegrationServer.Tests.Service;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace IntegrationServer.Tests.Hypervisors;

/// <summary>
/// A stand-in of stubs/HostStandIns started in-process on 127.0.0.1, over HTTPS with the certificate it
/// makes at start, which the service's certificate rules trust (as a user's rule would), and the settings
/// and certificate validator that the service hands its hypervisor clients.
/// </summary>
public sealed class RestStandIn : IDisposable
{
    public static readonly IComponentLogger Logger = ComponentLogger.CreateEmptyLogger();

    private readonly ServiceTestHost _service = new ServiceTestHost
    {
        Settings = { ["HypervisorSpecificSettings:Openstack:StandardAlgorithmSvmLocality"] = "Project", ["HypervisorSpecificSettings:Openstack:KeystoneApiVersion"] = "v3" }
    }.Start();

    public RestStandIn(string name, bool https, params string[] settings)
    {
        App = StandInHost.Start(name, 0, https ? settings.Append($"--{name}:https=true").ToArray() : settings);
        if (https)
        {
            Rules.SetRule(new SslRule("127.0.0.1", App.Services.GetRequiredService<X509Certificate2>().Thumbprint));
        }
    }

    public WebApplication App { get; }

    public ServiceAddress Address => ServiceAddress.Create(new Uri(StandInHost.Address(App)).Authority);

    public ICertificateValidator Validator => _service.Get<ICertificateValidator>();

    public SslRulesManager Rules => _service.Get<SslRulesManager>();

    public IConfigDataProvider Config => _service.Get<IConfigDataProvider>();

    public void Dispose()
    {
        App.DisposeAsync().AsTask().Wait();
        _service.Dispose();
    }
}
