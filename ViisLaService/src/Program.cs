/*
 * Starts the web service: loads JSON settings from a fixed common folder, builds the loggers,
 * refuses to start unless the acceptance flag parses as true, logs the reachable about endpoints
 * and then runs a Kestrel host until it stops. The static fields carry state between these steps,
 * so MainInternal must set _config, _logger and _viisAddressesConfiguration before
 * CreateHostBuilder reads them. A refused acceptance writes a syslog entry and exits with code 6,
 * and any other failure is logged and rethrown. The finally block calls Finalize, which releases
 * the certificate and flushes logging.
 */
namespace ViisLaService;

using System.Security.Cryptography.X509Certificates;

using Configuration.CertificateManager;

using Exceptions;

using Daldario.VIIS.Logging;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

using NLog;

using ProgramConfig;
using ProgramConfig.HostConfig;
using ProgramConfig.KestrelServerConfig;

using Utilities;

public class Program
{
  private const string ViisStartFailedMessage = "The Integration Server failed to start";

  private static readonly TimeSpan _stopServerTimeout = TimeSpan.FromMinutes(1);

  private static readonly string[] _configurationFiles =
  [
    "appsettings.json",
    "appsettings.Development.json",
    "appsettings.logging.json",
    "appsettings.logging.Development.json"
  ];

  private static IConfiguration? _config;

  private static IComponentLogger? _logger;

  private static ViisAddressesConfiguration? _viisAddressesConfiguration;

  private static X509Certificate2? _viisCertificate;

  public static void Main(string[] args)
  {
    try
    {
      // The resolver is attached before MainInternal runs and detached after it returns or throws,
      // so assembly loads during startup and the whole host lifetime can fall back to the library
      // folder.
      AppDomain.CurrentDomain.AssemblyResolve +=
        AssemblyResolver.AssemblyResolveEventHandler;

      MainInternal(args);
    }
    finally
    {
      AppDomain.CurrentDomain.AssemblyResolve -=
        AssemblyResolver.AssemblyResolveEventHandler;
    }
  }

  private static void MainInternal(string[] args)
  {
    _config = ProgramConfig.HostConfig.ConfigurationBuilderExtensions.LoadConfigurationFromFiles(
        new ConfigurationBuilder()
          .SetBasePath("/var/opt/daldario/viis/common"), _configurationFiles).
      Build();

    // Automatic logging shutdown is turned off because Finalize flushes and shuts logging down
    // itself, after the last stopped message.
    LogManager.AutoShutdown = false;

    var loggersProvider = LoggerConfiguration.CreateLoggersProvider(_config);

    _logger = loggersProvider.CreateDefaultLogger();

    try
    {
      ValidateEulaAccept();

      _logger.Info("Starting service...");

      _viisAddressesConfiguration = new ViisAddressesConfiguration(
        _config,
        new NetworkInfoProvider());

      LogViisAddresses();

      CreateAndRunHost(args);
    }
    catch (EulaNotAcceptedException ex)
    {
      _logger.Error(ex, ViisStartFailedMessage);

      SyslogWriter.Write(
        SyslogWriter.Level.Fatal,
        "viis",
        "The End User License Agreement and Privacy Policy were not accepted");
      Environment.Exit(6);
    }
    catch (Exception e)
    {
      _logger.Error(e, ViisStartFailedMessage);
      throw;
    }
    finally
    {
      Finalize(loggersProvider);
    }
  }

  public static IHostBuilder CreateHostBuilder(string[] args)
  {
    return
      Host
        .CreateDefaultBuilder(args)
        .ConfigureServicePlatform()
        .UseContentRoot(AppDomain.CurrentDomain.BaseDirectory)
        .ConfigureWebHostDefaults(webBuilder =>
        {
          // Startup gets the logger created in MainInternal; this lambda and those below
          // dereference static fields, so building the host before MainInternal sets them throws
          // on null.
          webBuilder
            .UseStartup<Startup>(x => new Startup(x.Configuration, _logger!))
            .ConfigureAppConfiguration(
              (context, builder) =>
              {
                // Default sources are dropped and rebuilt: settings files first, then environment
                // variables, then the host configuration, each later source overriding keys of
                // earlier ones.
                builder.Sources.Clear();
                builder.LoadConfigurationFromFiles(_configurationFiles)
                  .AddEnvironmentVariables()
                  .AddConfiguration(context.Configuration);
              })
            .UseUrls(_viisAddressesConfiguration!.Address.ToString())
            .UseShutdownTimeout(_stopServerTimeout)
            .UseKestrel(options =>
            {
              options.ImportStartSettings();

              if (_viisAddressesConfiguration.SchemeIsHttps())
              {
                _viisCertificate = options.LoadCertificate();

                // Without a certificate the lambda returns early, so neither the HTTPS settings
                // nor the keep-alive timeout below are applied.
                if (_viisCertificate == null)
                {
                  return;
                }

                options
                  .ConfigureSslOptions()
                  .ConfigureHttps(_viisCertificate, _viisAddressesConfiguration);
              }
              
              options.ConfigureKeepAliveTimeout();
            });
        }).ConfigureLogging();
  }

  private static void ValidateEulaAccept()
  {
    // A missing key gives null, which TryParse rejects, so startup continues only for a value
    // parsing as true, such as "True"; "yes" or "1" raise the parse exception.
    var value = _config!["IsEulaAccepted"]!;

    try
    {
      if (bool.TryParse(value, out var isEulaAccepted))
      {
        if (!isEulaAccepted)
        {
          throw new EulaNotAcceptedException();
        }
      }
      else
      {
        throw new EulaNotAcceptedException("Cannot parse EULA accepted value");
      }
    }
    catch (Exception ex)
    {
      _logger!.Error(ex);
      throw;
    }
  }

  private static void LogViisAddresses()
  {
    var availableServices =
      _viisAddressesConfiguration!
        .GetAvailableAddresses()
        .Select(
          x =>
            $"{_viisAddressesConfiguration.Address.Scheme}://{x}:{_viisAddressesConfiguration.Address.Port}/api/about");

    // Union keeps the welcome header first and drops duplicate URLs before the lines are joined.
    _logger!.Info(string.Join(
      Environment.NewLine,
      new[]
      {
        "Welcome to VIIS Service!\n" +
        "\n" +
        "The next endpoint is available for you:"
      }.Union(
        availableServices)));
  }

  private static void CreateAndRunHost(string[] args)
  {
    var host = CreateHostBuilder(args).Build();

    host.Run();
  }

  private static void Finalize(ILoggersProvider? loggerProvider)
  {
    // Cleanup errors are swallowed so they cannot replace the exception already leaving
    // MainInternal.
    try
    {
      _logger!.Info("VIIS has been stopped");

      _viisCertificate?.Dispose();

      (loggerProvider as IDisposable)?.Dispose();
      LogManager.Flush();
      LogManager.Shutdown();
    }
    catch (Exception)
    {
      // do nothing
    }
  }
}
