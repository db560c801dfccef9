/*
 * Checks that ConfigDataProvider, built through ConfigReader over an in-memory IConfiguration,
 * reads the required keys and gives defaults for the rest, including for values it cannot parse.
 * It also checks that keys match whatever their case, that every missing required key is named in
 * one exception, and that SecurityParametersProvider over such settings has its built-in flag
 * values. Every test builds its settings with the Create helper, so only the keys a test adds or
 * removes differ from the required set.
 */
using Configuration;
using Daldario.VIIS.Logging;
using Microsoft.Extensions.Configuration;
using SecurityParams;
using Xunit;

namespace IntegrationServer.Tests.Models;

public class ConfigurationTests
{
    /// <summary>
    /// Returns a new dictionary on each call, so a test can add or remove keys without touching
    /// another test's copy. These six keys are enough for Create to succeed.
    /// </summary>
    private static Dictionary<string, string> RequiredKeys() => new()
    {
        ["Db:MainDatabasePath"] = "/var/lib/viis/db/main.db",
        ["Db:ProtectionPeriodsDatabasePath"] = "/var/lib/viis/db/periods.db",
        ["Multitenancy:ProtectionPeriodsReportsFolderPath"] = "/var/lib/viis/reports",
        ["Deployment:SvmImagesFolderPath"] = "/var/lib/viis/images",
        ["Logging:NLog:targets:ServiceLog:fileName"] = "/var/log/viis/service.log",
        ["Logging:NLog:targets:SvmManagementLog:fileName"] = "/var/log/viis/svm.log"
    };

    /// <summary>
    /// The reader and the provider each get an empty logger, so the tests write no log output.
    /// </summary>
    private static ConfigDataProvider Create(Dictionary<string, string> values) =>
        new(new ConfigReader(new ConfigurationBuilder().AddInMemoryCollection(values).Build(), ComponentLogger.CreateEmptyLogger()),
            ComponentLogger.CreateEmptyLogger());

    [Fact]
    public void RequiredKeysAreReadAndTheRestTakeTheirDefaults()
    {
        var values = RequiredKeys();
        // The string "3" is parsed into the uint 3 asserted below.
        values["Tasks:MaxRunningTasksNumber"] = "3";
        // An unparseable level is not an error: the provider falls back to AreaLevel.Default, as
        // asserted below.
        values["Svm:VmAreaLevel"] = "not a level";

        using var provider = Create(values);

        Assert.Equal("/var/lib/viis/db/main.db", provider.Db.MainDatabasePath);
        Assert.Equal(3u, provider.Tasks.MaxRunningTasksNumber);
        // The key is not set, so the default of 1000 applies.
        Assert.Equal(1000u, provider.Tasks.MaxQueuedTasksNumber);
        Assert.Equal(TimeSpan.FromSeconds(300), provider.Behaviours.HypervisorsUpdatePollInterval);
        Assert.Equal(Daldario.Virtualization.Common.AreaLevel.Default, provider.Svm.AreaFiltrationLevel);
        Assert.Equal(Daldario.Virtualization.Common.OpenStackEntity.Tenant,
            provider.HypervisorSpecificSettings.OpenstackSettings.DatacenterMapping);
    }

    [Fact]
    public void KeysAreReadWhateverTheirCase()
    {
        // The source holds lowercase keys while the reads below use mixed case, so the lookup
        // ignores case. The ":0" suffix makes an array element that ReadArray returns as a
        // one-item array.
        var reader = new ConfigReader(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["db:maindatabasepath"] = "/var/lib/viis/db/main.db",
            ["server:availableserversecurityprotocols:0"] = "Tls12"
        }).Build(), ComponentLogger.CreateEmptyLogger());

        Assert.Equal("/var/lib/viis/db/main.db", reader.Read("Db:MainDatabasePath"));
        Assert.Equal(new[] { "Tls12" }, reader.ReadArray<string>("Server:AvailableServerSecurityProtocols"));
    }

    [Fact]
    public void MissingRequiredKeysAreReportedTogether()
    {
        var values = RequiredKeys();
        values.Remove("Db:MainDatabasePath");
        values.Remove("Deployment:SvmImagesFolderPath");

        // Assert.Throws matches the exact type, so a subclass of Exception would fail this test.
        var error = Assert.Throws<Exception>(() => Create(values));

        // Both removed keys appear in a single message, separated by ", ".
        Assert.Equal("Some necessary config keys are not found in config file: Db:MainDatabasePath, Deployment:SvmImagesFolderPath",
            error.Message);
    }

    [Fact]
    public void SecurityFlagsAreTheBuiltInDefaults()
    {
        using var provider = Create(RequiredKeys());

        // No security keys are set, so every flag read here is a default.
        var flags = new SecurityParametersProvider(provider);

        Assert.True(flags.AddDenyAclForUsersGroupToViisDatabase && flags.AddDenyAclForUserGroupToViisLogs
            && flags.RandomizeDefaultUserPasswords && flags.IsPasswordValidationEnabled && flags.CheckSecuredFoldersIndependence);
        Assert.False(flags.IsExplicitDebugMode || flags.IsMetricsEnabled || flags.IsSensitiveDataFilteringDisabled);
    }
}
