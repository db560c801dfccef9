/*
 * Starts the real service in two ways, with the shipped settings installed in the fixed settings
 * folder. The first test runs the program as a separate dotnet process and expects exit code 6 and
 * a logged EulaNotAcceptedException. The second sets the private static fields that Program fills
 * after the EULA check, builds the host in-process, and expects the start to fail with a
 * FormatException from DistributedEncryptor after both database files exist. InstallationGuard
 * records every path that is overwritten or created, and Dispose restores them.
 */
using System.Diagnostics;
using System.Reflection;
using Daldario.VIIS.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using ServiceProgram = ViisLaService.Program;
using ViisLaService.ProgramConfig;
using ViisLaService.ProgramConfig.HostConfig;
using Xunit;

namespace IntegrationServer.Tests.Service;

/// <summary>
/// The service as its start installs it: the shipped settings in the fixed settings folder (the
/// EULA not accepted), the folders they name created and empty. What a test finds installed there is put back when
/// it ends.
/// </summary>
public sealed class ServiceStartTests : IDisposable
{
    /// <summary>
    /// Only these three of the copied files are loaded into the test's configuration.
    /// </summary>
    private static readonly string[] SettingsFiles = ["appsettings.json", "appsettings.logging.json", "appsettings.logging.Development.json"];

    private readonly InstallationGuard _installation = new();

    private IConfiguration InstallShippedSettings()
    {
        // Each shipped JSON file from the output's config folder is copied over. Any installed
        // file with the same name is moved aside first.
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "config"), "*.json"))
        {
            var installed = Path.Combine(ServiceTestHost.SettingsFolder, Path.GetFileName(file));
            _installation.MoveAside(installed);
            Directory.CreateDirectory(ServiceTestHost.SettingsFolder);
            File.Copy(file, installed);
        }

        var configuration = new ConfigurationBuilder().LoadConfigurationFromFiles(SettingsFiles).Build();
        // For file-path keys the containing folder is taken. The reports and images keys are
        // folders already.
        var folders = new[] { "Db:MainDatabasePath", "Db:ProtectionPeriodsDatabasePath", "Logging:NLog:targets:ServiceLog:fileName" }
            .Select(key => Path.GetDirectoryName(configuration[key])!)
            .Concat([configuration["Multitenancy:ProtectionPeriodsReportsFolderPath"]!, configuration["Deployment:SvmImagesFolderPath"]!]);
        // Distinct avoids moving aside a folder this loop has just created when two keys share it.
        foreach (var folder in folders.Distinct())
        {
            _installation.MoveAside(folder);
            Directory.CreateDirectory(folder);
        }

        return configuration;
    }

    public void Dispose()
    {
        // The logger that the second test configures writes to the log folder through NLog's process-wide configuration.
        NLog.LogManager.Configuration = null;
        // Restores the moved-aside paths in reverse order and removes the folders that were
        // created.
        _installation.Dispose();
    }

    [Fact]
    public void StartIsRefusedWithExitCode6WhileTheEulaIsNotAccepted()
    {
        var configuration = InstallShippedSettings();
        var serviceLog = configuration["Logging:NLog:targets:ServiceLog:fileName"]!;
        // Deleting the log means the text checked below can only come from this run.
        File.Delete(serviceLog);

        using var process = Process.Start(new ProcessStartInfo("dotnet", typeof(ServiceProgram).Assembly.Location)
        {
            RedirectStandardOutput = true, RedirectStandardError = true
        })!;
        // WaitForExit returns false if the process is still running after 60 seconds.
        Assert.True(process.WaitForExit(60_000));

        // Exit code 6 is the refusal this test expects when the EULA is not accepted.
        Assert.Equal(6, process.ExitCode);
        var log = File.ReadAllText(serviceLog);
        Assert.Contains("The Integration Server failed to start", log);
        Assert.Contains("EulaNotAcceptedException", log);
    }

    [Fact]
    public void StartBehindTheEulaCheckCreatesTheProtectionPeriodsDatabaseThenStopsAtTheWithheldKeyMaterial()
    {
        var configuration = InstallShippedSettings();
        // What Program.MainInternal sets before it builds the host, once the EULA check has passed.
        SetProgramField("_config", configuration);
        SetProgramField("_logger", LoggerConfiguration.CreateLoggersProvider(configuration).CreateDefaultLogger());
        SetProgramField("_viisAddressesConfiguration", new ViisAddressesConfiguration(configuration, new NetworkInfoProvider()));

        // Builds the host with empty command-line arguments.
        using var host = ServiceProgram.CreateHostBuilder([]).Build();
        var error = Record.Exception(() => host.Start());
        Assert.NotNull(error);

        // Follows the InnerException chain down to the deepest exception.
        var rootCause = error;
        while (rootCause.InnerException != null)
        {
            rootCause = rootCause.InnerException;
        }

        Assert.IsType<FormatException>(rootCause);
        Assert.Contains("DistributedEncryptor", rootCause.StackTrace);
        // Both database files exist even though the start failed, so they were created before the
        // failure.
        Assert.True(File.Exists(configuration["Db:ProtectionPeriodsDatabasePath"]));
        Assert.True(File.Exists(configuration["Db:MainDatabasePath"]));
    }

    private static void SetProgramField(string name, object value) =>
        typeof(ServiceProgram).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, value);
}
