/*
 * Configures the ASP.NET Core application: registers controllers from several assemblies and the
 * service bindings, then builds the request pipeline and starts the internal managers. Configure
 * validates configuration before adding any middleware. Each request then goes through request
 * logging, JSON or XML preprocessing chosen by path, authentication and authorization before
 * reaching the controllers. Internal components start in a fixed order and, once the host begins
 * stopping, stop in exactly the reverse order, after which the shared cancellation source is
 * cancelled and disposed. That cancellation source and the metrics collector are the state shared
 * between pipeline setup and shutdown.
 */
namespace ViisLaService;

using System.Diagnostics;
using System.Text.Json.Serialization;

using AuthConfiguration.Interfaces;

using CertificateHelper;
using CertificateHelper.Interfaces;

using Configuration;
using Configuration.CertificateManager;

using webapi.Controllers;
using webapi.Middleware;

using Daldario.Ksc.Management.Interfaces;
using Daldario.VIIS.Logging;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Infrastructures;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Infrastructures;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization3.Interfaces;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

using ProtectionPeriods;

using SecurityParams;

using Utilities;

using Common;

using Model.ProtectionPeriods;
using StartupConfig.AppBuilderExtensions;
using StartupConfig.ServiceExtensions;
using System.Runtime;

public class Startup
{
  /// <summary>
  /// Shared with the integrity check; StopInternalComponents cancels it and DisposeResources
  /// disposes it afterwards.
  /// </summary>
  private readonly CancellationTokenSource _operationsCancellator =
    new();

  private readonly IComponentLogger _rootLogger;

  private readonly IComponentLogger _logger;

  /// <summary>
  /// Passed to UseIntegrityCheck as the check interval (one hour) and, below, the age past which an
  /// item counts as old (three hours).
  /// </summary>
  private readonly TimeSpan _removeOldItemsCheckInterval =
    TimeSpan.FromHours(1);

  private readonly TimeSpan _itemAgeToBeOld =
    TimeSpan.FromHours(3);

  /// <summary>
  /// Requests under these path prefixes get JSON preprocessing and all others get XML
  /// preprocessing; IsJsonRequest does the matching.
  /// </summary>
  private static readonly string[] _jsonRequestsPaths =
  [
    "/api/2.0/virtualization/tenants/report",
    "/api/3.0"
  ];

  /// <summary>
  /// Set in Configure from UseMetricsIfDebugMode and may stay null; disposed at shutdown.
  /// </summary>
  private IDisposable? _systemMetricsCollector;

  /// <summary>
  /// Built apart from the host configuration, from its own settings file, and used both for utility
  /// bindings and for log protection.
  /// </summary>
  public readonly IConfiguration CertificateManagerConfiguration =
    new ConfigurationBuilder()
      .SetBasePath("/var/opt/daldario/viis/common")
      .AddJsonFile("appsettings.certificate_manager.json")
      .Build();

  public Startup(IConfiguration configuration, IComponentLogger rootLogger)
  {
    _rootLogger = rootLogger;
    _logger = rootLogger.CreateChildLogger(GetType());
    Configuration = configuration;
  }

  public IConfiguration Configuration { get; }

  public void ConfigureServices(IServiceCollection services)
  {
    _logger.Trace("Service configuration started");
    _logger.Debug($"Using server GC: {GCSettings.IsServerGC}");
    Stopwatch stopwatch = new();
    stopwatch.Start();
    // Application parts let MapControllers find controllers in other assemblies;
    // DefaultIgnoreCondition Never writes null properties into JSON responses instead of omitting
    // them.
    IMvcBuilder mvcBuilder = services.AddControllers()
      .AddXmlSerializerFormatters()
      .AddJsonOptions(
          options =>
          {
            options.JsonSerializerOptions.DefaultIgnoreCondition =
              JsonIgnoreCondition.Never;
          })
      .AddApplicationPart(typeof(AboutController).Assembly)
      .AddApplicationPart(typeof(ApiV1InfrastructuresController).Assembly)
      .AddApplicationPart(typeof(ApiV3InfrastructuresController).Assembly);
    services.AddAuthorizationDependencies();

    // Both keys are read with the null-forgiving operator, so a missing key passes null on to
    // AddBindings.
    var mainConnectionString =
        Configuration["Db:MainDatabasePath"]!;

    var protectionPeriodsConnectionString =
        Configuration["Db:ProtectionPeriodsDatabasePath"]!;

    services.AddBindings(mainConnectionString, protectionPeriodsConnectionString);
    services.AddBlueprints();
    services.InitializeServices(_rootLogger);

    services.InitializePlatformDependentServices();

    services.AddPlatfromDependentAuthentication();
    services.AddPlatfromDependentAuthorization();

    services.RegisterUtilitiesBindings(CertificateManagerConfiguration);

    stopwatch.Stop();
    var elapsed = stopwatch.Elapsed;
    _logger.Trace($"Service configuration finished. Elapsed time: {elapsed.TotalSeconds} seconds");
  }

  public void Configure(
    IApplicationBuilder app,
    IWebHostEnvironment env,
    IHostApplicationLifetime applicationLifetime)
  {
    var configProvider = app.ApplicationServices
      .GetRequiredService<IConfigDataProvider>();

    var certificateManagerConfigProvider = app.ApplicationServices
      .GetRequiredService<ICertificateManagerConfigDataProvider>();

    var securityParametersProvider = app.ApplicationServices
      .GetRequiredService<ISecurityParametersProvider>();

    // Validation happens before any middleware is registered or component started.
    StartupController.ValidateConfiguration(
      securityParametersProvider,
      configProvider,
      certificateManagerConfigProvider);


    using var process = Process.GetCurrentProcess();
    _logger.Info(
      $"Service VIIS version: {Common.Utils.GetProductVersion()}, process PID: {process.Id}");
    _logger.Info($"Operating system: {Environment.OSVersion}");
    _logger.Info(
      $"Config:{Environment.NewLine}{configProvider}");

    _logger.Trace("App building started");
    Stopwatch stopwatch = new();
    stopwatch.Start();
    EncryptionPoliciesSettingsConfigurator.Configure(configProvider);

    var protectionPeriodsSessionFactory = app.ApplicationServices
      .GetRequiredService<IProtectionPeriodsSessionFactory>();

    app.ProtectLogs(Configuration, CertificateManagerConfiguration);

    app.UseContextRewriter(_logger);

    // Routing comes first so later middleware sees the selected endpoint, and authentication must
    // precede authorization so the user is known when policies are checked.
    app.UseRouting();

    app.UseMiddleware<ViisRequestLoggingMiddleware>();

    // The two predicates are complementary, so every request passes through exactly one
    // preprocessing middleware.
    app.UseWhen(
      context => IsJsonRequest(context),
      appBuilder => { appBuilder.UseMiddleware<JsonViisPreprocessingMiddleware>(); });

    app.UseWhen(
      context => !IsJsonRequest(context),
      appBuilder => { appBuilder.UseMiddleware<XmlViisPreprocessingMiddleware>(); });

    app.UseAuthentication();
    app.UseAuthorization();

    _systemMetricsCollector = app.UseMetricsIfDebugMode();

    app.UseEndpoints(endpoints => { endpoints.MapControllers(); });
    
    // Receives the shared cancellation source that StopInternalComponents cancels at shutdown.
    app.UseIntegrityCheck(
      _logger,
      _removeOldItemsCheckInterval,
      _itemAgeToBeOld,
      _operationsCancellator);

    app.ConfigureProxy(configProvider, _logger);

    // Internal components start only after the whole pipeline is built.
    StartInternalComponents(app.ApplicationServices);

    // The callback runs when the host begins shutting down, stopping components first and then
    // releasing resources.
    applicationLifetime.ApplicationStopping.Register(
      () => { OnApplicationStopping(app.ApplicationServices); });
    stopwatch.Stop();
    var elapsed = stopwatch.Elapsed;
    _logger.Trace($"App building finished. Elapsed time: {elapsed.TotalSeconds} seconds");
  }

  private void StartInternalComponents(IServiceProvider serviceProvider)
  {
    _logger.Trace("Starting internal system components");

    // StopInternalComponents stops these components in exactly the reverse order, so a change to
    // this sequence needs the matching change there.
    var configProvider = serviceProvider.GetRequiredService<IConfigDataProvider>();

    var certificateValidator = serviceProvider.GetRequiredService<ICertificateValidator>();

    HttpClientHandlerFactory.Initialize(certificateValidator, configProvider, _rootLogger);

    var infrastructuresManager = serviceProvider.GetRequiredService<IInfrastructuresManager>();
    infrastructuresManager.Initialize();

    var authConfigReader = serviceProvider.GetRequiredService<IAuthConfigDataReader>();
    authConfigReader.Initialize();

    var taskBlueprintContainer = serviceProvider.GetRequiredService<ITaskBlueprintContainer>();
    taskBlueprintContainer.Initialize();

    var taskManager = serviceProvider.GetRequiredService<ITaskManager>();
    taskManager.Initialize();

    var periodsManager = serviceProvider.GetRequiredService<IProtectionPeriodsManager>();
    periodsManager.Initialize();

    var kscManager = serviceProvider.GetRequiredService<IKscManager>();
    kscManager.Initialize();

    var multitenancyManager = serviceProvider.GetRequiredService<IMultiTenancyManager>();
    multitenancyManager.Initialize();

    var svmManager = serviceProvider.GetRequiredService<ISvmManager>();
    svmManager.Initialize();

    var imageManager = serviceProvider.GetRequiredService<ISvmImageManager>();
    imageManager.Initialize();
  }

  private void StopInternalComponents(IServiceProvider serviceProvider)
  {
    // The image manager stops first and the infrastructures manager last, mirroring the start
    // order.
    _logger.Info("Stopping internal system components");

    var imageManager = serviceProvider.GetRequiredService<ISvmImageManager>();
    imageManager.Stop();

    var svmManager = serviceProvider.GetRequiredService<ISvmManager>();
    svmManager.Stop();

    var multitenancyManager = serviceProvider.GetRequiredService<IMultiTenancyManager>();
    multitenancyManager.Stop();

    var kscManager = serviceProvider.GetRequiredService<IKscManager>();
    kscManager.Stop();

    var periodsManager = serviceProvider.GetRequiredService<IProtectionPeriodsManager>();
    periodsManager.Stop();

    var taskManager = serviceProvider.GetRequiredService<ITaskManager>();
    taskManager.Stop();

    var taskBlueprintContainer = serviceProvider.GetRequiredService<ITaskBlueprintContainer>();
    taskBlueprintContainer.Stop();

    var authConfigReader = serviceProvider.GetRequiredService<IAuthConfigDataReader>();
    authConfigReader.Stop();

    var infrastructuresManager =
      serviceProvider.GetRequiredService<IInfrastructuresManager>();
    infrastructuresManager.Stop();

    // Cancel comes after every component has stopped and before DisposeResources disposes the
    // source; cancelling a disposed source would throw ObjectDisposedException.
    _operationsCancellator.Cancel();
  }

  private void DisposeResources(IServiceProvider serviceProvider)
  {
    _logger.Info("Disposing resources");

    // The config provider is disposed only if its registered implementation is IDisposable.
    if (serviceProvider.GetRequiredService<IConfigDataProvider>() is IDisposable disposable)
    {
      disposable.Dispose();
    }

    _operationsCancellator.Dispose();

    SafeDisposeMetricsCollector();
  }

  private void SafeDisposeMetricsCollector()
  {
    // Exceptions from the collector are ignored so shutdown carries on; a null collector is
    // skipped.
    try
    {
      _systemMetricsCollector?.Dispose();
    }
    catch
    {
      // do nothing
    }
  }

  private void OnApplicationStopping(IServiceProvider serviceProvider)
  {
    // Stopping comes before disposing, so components stop while the config provider and
    // cancellation source are still usable.
    StopInternalComponents(serviceProvider);
    DisposeResources(serviceProvider);
  }

  /// <summary>
  /// StartsWithSegments matches whole segments and ignores case: "/API/3.0/tasks" and "/api/3.0"
  /// match, while "/api/3.01" does not.
  /// </summary>
  private bool IsJsonRequest(HttpContext context)
    => _jsonRequestsPaths.Any(
      x => context.Request.Path.StartsWithSegments(x, StringComparison.OrdinalIgnoreCase));
}
