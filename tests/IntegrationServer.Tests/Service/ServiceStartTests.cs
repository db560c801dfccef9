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
/// EULA not accepted), the folders they name created.
/// </summary>
public class ServiceStartTests
{
    private static readonly string[] SettingsFiles = ["appsettings.json", "appsettings.logging.json", "appsettings.logging.Development.json"];

    private static IConfiguration InstallShippedSettings()
    {
        var shipped = Path.Combine(AppContext.BaseDirectory, "config");
        Directory.CreateDirectory(ServiceTestHost.SettingsFolder);
        foreach (var file in Directory.GetFiles(shipped, "*.json"))
        {
            File.Copy(file, Path.Combine(ServiceTestHost.SettingsFolder, Path.GetFileName(file)), true);
        }

        var configuration = new ConfigurationBuilder().LoadConfigurationFromFiles(SettingsFiles).Build();
        foreach (var folder in new[] { "Db:MainDatabasePath", "Db:ProtectionPeriodsDatabasePath", "Logging:NLog:targets:ServiceLog:fileName" })
        {
            var path = Path.GetDirectoryName(configuration[folder])!;
            if (folder.StartsWith("Db:") && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

            Directory.CreateDirectory(path);
        }

        Directory.CreateDirectory(configuration["Multitenancy:ProtectionPeriodsReportsFolderPath"]!);
        Directory.CreateDirectory(configuration["Deployment:SvmImagesFolderPath"]!);
        return configuration;
    }

    [Fact]
    public void StartIsRefusedWithExitCode6WhileTheEulaIsNotAccepted()
    {
        var configuration = InstallShippedSettings();
        var serviceLog = configuration["Logging:NLog:targets:ServiceLog:fileName"]!;
        File.Delete(serviceLog);

        using var process = Process.Start(new ProcessStartInfo("dotnet", typeof(ServiceProgram).Assembly.Location)
        {
            RedirectStandardOutput = true, RedirectStandardError = true
        })!;
        Assert.True(process.WaitForExit(60_000));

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

        using var host = ServiceProgram.CreateHostBuilder([]).Build();
        var error = Record.Exception(() => host.Start());
        Assert.NotNull(error);

        var rootCause = error;
        while (rootCause.InnerException != null)
        {
            rootCause = rootCause.InnerException;
        }

        Assert.IsType<FormatException>(rootCause);
        Assert.Contains("DistributedEncryptor", rootCause.StackTrace);
        Assert.True(File.Exists(configuration["Db:ProtectionPeriodsDatabasePath"]));
        Assert.True(File.Exists(configuration["Db:MainDatabasePath"]));
    }

    private static void SetProgramField(string name, object value) =>
        typeof(ServiceProgram).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, value);
}
