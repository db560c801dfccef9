using System.Reflection;
using Common;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Extensions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using IntegrationServer.Tests.Persistence;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ViisLaService;
using Users.Interfaces;
using ViisLaService.ProgramConfig.HostConfig;
using User = Persistence.NHibernateDatabase.Scheme.Models.Users.User;

namespace IntegrationServer.Tests.Service;

/// <summary>
/// The service as Program.CreateHostBuilder builds it, with ViisLaService's Startup (its registrations, its pipeline and
/// StartInternalComponents), on a test server instead of Kestrel. Its settings are the test's own: databases,
/// reports, images and the log targets in a temp folder (no log rules: nothing is written), changeable before Start.
/// Startup's constructor reads the certificate manager's settings from the fixed settings folder: the shipped file is
/// installed there when missing, as the README's start command does, and removed again once the host has started
/// (Startup reads it once), so that a host that is never disposed leaves the settings folder as it was too.
/// </summary>
public sealed class ServiceTestHost : IDisposable
{
    internal const string SettingsFolder = "/var/opt/daldario/viis/common";
    private readonly Assembly _testControllers;
    private IHost _host;

    /// <param name="testControllers">An assembly whose controllers the test adds to the program's.</param>
    public ServiceTestHost(Assembly testControllers = null)
    {
        _testControllers = testControllers;
        foreach (var folder in new[] { "db", "logs", "reports", "images" })
        {
            Directory.CreateDirectory(System.IO.Path.Combine(Folder, folder));
        }

        Settings = new Dictionary<string, string>
        {
            ["Server:Address"] = "http://127.0.0.1:7271", ["Db:MainDatabasePath"] = Database.Path, ["Db:ProtectionPeriodsDatabasePath"] = Path("db/periods.db"),
            ["Multitenancy:ProtectionPeriodsReportsFolderPath"] = Path("reports"), ["Deployment:SvmImagesFolderPath"] = Path("images"),
            ["Logging:NLog:targets:ServiceLog:fileName"] = Path("logs/service.log"), ["Logging:NLog:targets:SvmManagementLog:fileName"] = Path("logs/svm.log")
        };
    }

    public string Folder { get; } = Directory.CreateTempSubdirectory("viis-service-").FullName;

    /// <summary>
    /// The main database as DatabaseFactory.CreateMainDb leaves it: the schema exported, no default users.
    /// </summary>
    public TestDatabase Database { get; } = new();

    public Dictionary<string, string> Settings { get; }

    public IServiceProvider Services => _host.Services;

    public TestServer Server => _host.GetTestServer();

    public string Path(string name) => System.IO.Path.Combine(Folder, name);

    public T Get<T>() => Services.GetRequiredService<T>();

    public ServiceTestHost Start()
    {
        var shipped = System.IO.Path.Combine(SettingsFolder, "appsettings.certificate_manager.json");
        using var installation = new InstallationGuard();
        if (!File.Exists(shipped))
        {
            installation.MoveAside(shipped);
            Directory.CreateDirectory(SettingsFolder);
            File.Copy(System.IO.Path.Combine(AppContext.BaseDirectory, "config", "appsettings.certificate_manager.json"), shipped);
        }

        var logger = ComponentLogger.CreateEmptyLogger();
        _host = Host.CreateDefaultBuilder().ConfigureServicePlatform().UseContentRoot(AppDomain.CurrentDomain.BaseDirectory)
            .ConfigureWebHostDefaults(web => web
                .UseStartup(context => new Startup(context.Configuration, logger))
                .ConfigureAppConfiguration((_, builder) =>
                {
                    builder.Sources.Clear();
                    builder.AddInMemoryCollection(Settings);
                })
                .UseTestServer()
                .ConfigureTestServices(services =>
                {
                    // What the withheld key material blocks (README, where the start stops): CreateMainDb stops at the
                    // default users after exporting the schema, so the main database's session factory is opened over
                    // that schema; and the parts that encrypt (Persistence.NHibernateDatabase.Auth's JWT keys, Daldario.Viis.Infrastructures.Core's and Daldario.Viis.Infrastructures.NsxT's credentials, Daldario.Ksc.Management.Core's KSC
                    // settings) get ReversingEncryption.
                    services.AddSingleton(Database.SessionFactory);
                    services.AddSingleton<IEncryptionService, ReversingEncryption>();
                    if (_testControllers != null)
                    {
                        services.AddControllers().AddApplicationPart(_testControllers);
                    }
                }))
            .ConfigureLogging().Start();
        return this;
    }

    /// <summary>
    /// Adds an Admin user with the password; its name is new each time, as Persistence.NHibernateDatabase.Users caches users by name for the
    /// whole process.
    /// </summary>
    public string AddAdmin(string password)
    {
        var name = "admin-" + Guid.NewGuid().ToString("N")[..8];
        var salt = Utils.MakeCryptoGuid().ToString();
        Get<IUsersDataProvider>().CreateUser(new User
        {
            Name = name, Roles = "Admin", Salt = salt, SaltedPasswordHash = Utils.GetSha256Hash(password + salt)
        });
        return name;
    }

    public async Task<TaskInfo> Finished(string taskId, int seconds = 30)
    {
        await Get<ITaskManager>().WaitForCompletionAsync(taskId).WaitAsync(TimeSpan.FromSeconds(seconds));
        return Get<ITaskManager>().GetTask(taskId);
    }

    public void Dispose()
    {
        // Stopping runs Startup's OnApplicationStopping: the components stop in its order.
        _host?.StopAsync().Wait();
        _host?.Dispose();
        Database.Dispose();
        Directory.Delete(Folder, true);
    }
}
