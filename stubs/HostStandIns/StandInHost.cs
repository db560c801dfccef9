// Runs the stand-in servers of this project. Each server is one file with a class implementing
// IStandIn; Start finds it by its Name, so adding a server is adding a file.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using CertificateGeneratorLib;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace HostStandIns;

public interface IStandIn
{
    /// <summary>
    /// The name the server is started by (command line, tests).
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Adds the server's endpoints; its settings are under app.Configuration's section Name.
    /// </summary>
    void Map(WebApplication app);
}

public static class StandInHost
{
    private static readonly Dictionary<string, Type> StandIns = typeof(StandInHost).Assembly.GetTypes()
        .Where(type => typeof(IStandIn).IsAssignableFrom(type) && type is { IsClass: true, IsAbstract: false })
        .ToDictionary(type => ((IStandIn)Activator.CreateInstance(type)!).Name, StringComparer.OrdinalIgnoreCase);

    public static IEnumerable<string> Names => StandIns.Keys;

    /// <summary>
    /// Starts the named server on 127.0.0.1 (port 0 takes a free one: see Address). Settings are
    /// command-line style: "--ksc:user=admin";
    /// "--<name>:https=true" serves HTTPS with a certificate made at start, as the real servers of
    /// some clients are reached over HTTPS only.
    /// </summary>
    public static WebApplication Start(string name, int port, params string[] settings) =>
        Start(name, port, settings.Contains($"--{name}:https=true", StringComparer.OrdinalIgnoreCase)
            ? CertificateGenerator.GenerateSvmCertificate(CertificateGenerator.GenerateCaCertificate(2048), 2048)
            : null, settings);

    /// <summary>
    /// With a certificate the server answers HTTPS with it, for the clients that build "https://"
    /// addresses.
    /// </summary>
    public static WebApplication Start(string name, int port, X509Certificate2? certificate, params string[] settings)
    {
        if (!StandIns.TryGetValue(name, out var type))
        {
            throw new ArgumentException($"No stand-in named '{name}'; known: {string.Join(", ", Names)}");
        }

        var builder = WebApplication.CreateSlimBuilder(settings);
        if (certificate == null)
        {
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        }
        else
        {
            // The server can read its certificate from its services.
            builder.Services.AddSingleton(certificate);
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));
        }

        builder.Logging.ClearProviders();
        var app = builder.Build();
        ((IStandIn)Activator.CreateInstance(type)!).Map(app);
        app.Start();
        return app;
    }

    /// <summary>
    /// The address the started server listens on, e.g. "http://127.0.0.1:41234".
    /// </summary>
    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
}
