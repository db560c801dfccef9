/*
 * Checks DatabaseFactory. The protection-periods database is created on first use, and on the
 * second call over the same file it is validated and keeps its rows. Creating the main database
 * exports the schema and then stops with a FormatException raised from DistributedEncryptor. The
 * exported schema must still match the mappings.
 */
using Daldario.VIIS.Logging;
using Model.ProtectionPeriods;
using NHibernate.Tool.hbm2ddl;
using Persistence.NHibernateDatabase.Manager;
using Xunit;

namespace IntegrationServer.Tests.Persistence;

public class DatabaseFactoryTests
{
    [Fact]
    public void ProtectionPeriodsDatabaseIsCreatedThenValidatedKeepingItsRows()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("viis-pp-").FullName, "periods.db");
        var logger = ComponentLogger.CreateEmptyLogger();

        // The first call creates the file and its schema. Both using blocks end before the file is
        // reopened.
        using (var factory = DatabaseFactory.CreateProtectionPeriodsDb(path, logger).SessionFactory)
        using (var session = factory.OpenStatelessSession())
        {
            session.Insert(new AgentProtectionPeriod { VmId = "vm-1", ProtectionStartedTimestamp = 100 });
        }

        // A second call on the existing file keeps the inserted row.
        using var reopened = DatabaseFactory.CreateProtectionPeriodsDb(path, logger).SessionFactory;
        using var check = reopened.OpenStatelessSession();
        Assert.Equal(100ul, check.Query<AgentProtectionPeriod>().Single().ProtectionStartedTimestamp);
    }

    [Fact]
    public void MainDatabaseSchemaIsExportedThenTheStartStopsAtTheWithheldKeyMaterial()
    {
        using var database = new TestDatabase();

        // TestDatabase records the exception from CreateMainDb instead of letting it escape.
        Assert.IsType<FormatException>(database.StopException);
        Assert.Contains("DistributedEncryptor", database.StopException.StackTrace);
        // Validate throws if the exported tables do not match the NHibernate mappings.
        new SchemaValidator(database.Configuration).Validate();
    }
}
