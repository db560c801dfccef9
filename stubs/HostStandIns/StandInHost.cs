// Runs the stand-in servers of this project. Each server is one file with a class implementing
// IStandIn; Start finds it by its Name, so adding a server is adding a file.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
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

        return Serve(port, certificate, settings, ((IStandIn)Activator.CreateInstance(type)!).Map);
    }

    /// <summary>
    /// Starts a server on 127.0.0.1 with the endpoints that map adds (also a further server of a
    /// stand-in, e.g. an upload address of its own).
    /// </summary>
    internal static WebApplication Serve(int port, X509Certificate2? certificate, string[] settings, Action<WebApplication> map)
    {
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
        map(app);
        app.Start();
        return app;
    }

    /// <summary>
    /// The address the started server listens on, e.g. "http://127.0.0.1:41234".
    /// </summary>
    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

    /// <summary>
    /// The settings "<name>:user" and "<name>:password" that a server requires.
    /// </summary>
    internal static (string User, string Password) Credentials(WebApplication app, string name) =>
        (app.Configuration[$"{name}:user"] ?? throw new InvalidOperationException($"{name}:user is not set"),
            app.Configuration[$"{name}:password"] ?? throw new InvalidOperationException($"{name}:password is not set"));

    /// <summary>
    /// The Authorization header of the server's credentials under basic authentication.
    /// </summary>
    internal static string BasicAuthorization(WebApplication app, string name)
    {
        var (user, password) = Credentials(app, name);
        return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
    }

    internal static IResult Json(JsonNode body, int? statusCode = null) =>
        Results.Content(body.ToJsonString(), "application/json", statusCode: statusCode);
}

/// <summary>
/// An error a server answers with: the HTTP status and, where the server has them, its own code.
/// </summary>
internal sealed class ApiError(int status, string code, string message) : Exception(message)
{
    public ApiError(int status, string message)
        : this(status, "", message)
    {
    }

    public int Status { get; } = status;

    public string Code { get; } = code;
}
