using Configuration;
using Daldario.VIIS.Logging;
using Microsoft.Extensions.Configuration;
using NHibernate;
using NHibernate.Dialect;
using NHibernate.Driver;
using Persistence.NHibernateDatabase.Manager;
using Persistence.NHibernateDatabase.Scheme.Models.Boards;
using SecurityParams;
using Xunit;

namespace IntegrationServer.Tests.Persistence;

/// <summary>
/// The main database as the program creates it. DatabaseFactory.CreateMainDb exports the schema and
/// then stops at the withheld key material (its default users need the distributed encryptor), so
/// the session factory over the exported file is opened here with the factory's own settings.
/// </summary>
public sealed class TestDatabase : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("viis-db-").FullName;

    public TestDatabase()
    {
        Path = System.IO.Path.Combine(_folder, "main.db");
        StopException = Record.Exception(() => DatabaseFactory.CreateMainDb(Path, SecurityParameters(), ComponentLogger.CreateEmptyLogger()));
        Configuration = new NHibernate.Cfg.Configuration().SetProperties(new Dictionary<string, string>
        {
            ["dialect"] = typeof(SQLiteDialect).AssemblyQualifiedName,
            ["connection.driver_class"] = typeof(SQLite20Driver).AssemblyQualifiedName,
            ["connection.connection_string"] = $"Data Source={Path};Version=3",
            ["query.substitutions"] = "true=1;false=0"
        });
        SessionFactory = Configuration.AddAssembly(typeof(Board).Assembly).BuildSessionFactory();
    }

    public string Path { get; }

    public Exception StopException { get; }

    public NHibernate.Cfg.Configuration Configuration { get; }

    public ISessionFactory SessionFactory { get; }

    public static ISecurityParametersProvider SecurityParameters() => new SecurityParametersProvider(Settings());

    /// <summary>
    /// The settings provider over the required keys and the given ones; every other setting has its default.
    /// </summary>
    public static ConfigDataProvider Settings(Dictionary<string, string> more = null) =>
        new(new ConfigReader(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Db:MainDatabasePath"] = "/tmp/main.db", ["Db:ProtectionPeriodsDatabasePath"] = "/tmp/periods.db",
                ["Multitenancy:ProtectionPeriodsReportsFolderPath"] = "/tmp/reports", ["Deployment:SvmImagesFolderPath"] = "/tmp/images",
                ["Logging:NLog:targets:ServiceLog:fileName"] = "/tmp/s.log", ["Logging:NLog:targets:SvmManagementLog:fileName"] = "/tmp/m.log"
            }).AddInMemoryCollection(more ?? new()).Build(), ComponentLogger.CreateEmptyLogger()), ComponentLogger.CreateEmptyLogger());

    public void Dispose()
    {
        SessionFactory.Dispose();
        Directory.Delete(_folder, true);
    }
}
