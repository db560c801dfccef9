using System.Text;
using System.Text.Json.Serialization;
using AspNet.WebApi.Core.Extension;
using AuthConfiguration.Interfaces;
using Configuration;
using Daldario.VIIS.Authorization;
using Daldario.VIIS.Authorization.Jwt.Services;
using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;
using Daldario.VIIS.Authorization.Services.Interfaces;
using Daldario.VIIS.Authorization.Services.Sessions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using IntegrationServer.Tests.Persistence;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NHibernate;
using Persistence.NHibernateDatabase.Auth;
using Persistence.NHibernateDatabase.Users;
using Users.Interfaces;
using webapi;
using webapi.Controllers;
using webapi.Middleware;
using webapi.Middleware.Authentication;
using webapi.Middleware.Authentication.JWT.AccessToken;
using webapi.Middleware.Authentication.JWT.RefreshToken;
using ViisLaService;
using ViisLaService.StartupConfig.ServiceExtensions;

namespace IntegrationServer.Tests.WebApi;

/// <summary>
/// The service's web part as 079's Startup and ServiceExtensions join it (AddAuthorizationDependencies, the
/// bindings and filters the web part resolves, the schemes and policies; the pipeline of Startup.Configure),
/// over the test database, on a test server, with the controllers of 084 and 037 (Startup adds both) and the further
/// registrations a test adds: the program's own host stops at the withheld key material before it serves (DESIGN.md,
/// Start).
/// </summary>
public sealed class WebApiHost : IDisposable
{
    private static readonly string[] JsonRequestsPaths = ["/api/2.0/virtualization/tenants/report", "/api/3.0"];

    /// <summary>
    /// The program's IEncryptionService (071 DistributedEncryptor) cannot be built: its key material is withheld
    /// (DESIGN.md, Start). So 069, which keeps the JWT keys, gets this reversible one, and only it.
    /// </summary>
    private sealed class TestEncryptionService : IEncryptionService
    {
        public string Encrypt(string data) => Convert.ToBase64String(Encoding.UTF8.GetBytes(data));

        public string Decrypt(string data) => Encoding.UTF8.GetString(Convert.FromBase64String(data));
    }

    private readonly IHost _host;

    public WebApiHost(TestDatabase database, Action<IServiceCollection> addServices = null)
    {
        var logger = ComponentLogger.CreateEmptyLogger();
        _host = new HostBuilder().ConfigureWebHost(web => web.UseTestServer().ConfigureServices(services =>
        {
            services.AddControllers().AddXmlSerializerFormatters()
                .AddJsonOptions(options => options.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.Never)
                .AddApplicationPart(typeof(AboutController).Assembly)
                .AddApplicationPart(typeof(Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Infrastructures.ApiV1InfrastructuresController).Assembly)
                .AddApplicationPart(typeof(AdminProbeController).Assembly);
            services.AddAuthorizationDependencies();
            services.AddSingleton<IAuthConfigDataReader>(s =>
                new AuthConfigDataProvider(s.GetRequiredService<ISessionFactory>(), new TestEncryptionService(), logger));
            services.AddSingleton<IConfigDataProvider>(Settings(logger));
            services.AddSingleton(database.SessionFactory);
            services.AddSingleton<IUsersDataProvider, UsersDataProvider>();
            services.AddSingleton<ApiV1DefaultExceptionFilterAttribute>();
            services.AddSingleton<ApiV3DefaultExceptionFilterAttribute>();
            services.AddSingleton(logger);
            addServices?.Invoke(services);
            services.AddPlatfromDependentAuthentication();
            services.AddPlatfromDependentAuthorization();
        }).Configure(app =>
        {
            app.UseRouting();
            app.UseMiddleware<ViisRequestLoggingMiddleware>();
            app.UseWhen(IsJsonRequest, json => json.UseMiddleware<JsonViisPreprocessingMiddleware>());
            app.UseWhen(context => !IsJsonRequest(context), xml => xml.UseMiddleware<XmlViisPreprocessingMiddleware>());
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        })).Start();
        Services.GetRequiredService<IAuthConfigDataReader>().Initialize();
    }

    public IServiceProvider Services => _host.Services;

    public TestServer Server => _host.GetTestServer();

    private static bool IsJsonRequest(HttpContext context) =>
        JsonRequestsPaths.Any(path => context.Request.Path.StartsWithSegments(path, StringComparison.OrdinalIgnoreCase));

    private static ConfigDataProvider Settings(IComponentLogger logger) =>
        new(new ConfigReader(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Server:Address"] = "http://127.0.0.1:7271",
            ["Db:MainDatabasePath"] = "/tmp/main.db", ["Db:ProtectionPeriodsDatabasePath"] = "/tmp/periods.db",
            ["Multitenancy:ProtectionPeriodsReportsFolderPath"] = "/tmp/reports", ["Deployment:SvmImagesFolderPath"] = "/tmp/images",
            ["Logging:NLog:targets:ServiceLog:fileName"] = "/tmp/s.log", ["Logging:NLog:targets:SvmManagementLog:fileName"] = "/tmp/m.log"
        }).Build(), logger), logger);

    public void Dispose() => _host.Dispose();
}

/// <summary>
/// An Admin-only endpoint of each API version, as the service's controllers have (084 holds none).
/// </summary>
public sealed class AdminProbeController : ApiControllerBase
{
    [HttpGet("api/1.0/probe")]
    [Daldario.VIIS.Authorization.Xml.AuthorizeRoles(AuthPolicies.V1Auth, RoleNames.AdminRole)]
    public string GetV1() => User.Identity!.Name;

    [HttpGet("api/3.0/probe")]
    [Daldario.VIIS.Authorization.Json.AuthorizeRoles(AuthPolicies.V3Auth, RoleNames.AdminRole)]
    public string GetV3() => User.Identity!.Name;
}
