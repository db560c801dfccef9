using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using CertificateHelper;
using CertificateHelper.Interfaces;
using CertificateHelper.Models;
using Common;
using Configuration;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Ssh;
using Daldario.Viis.Infrastructures.Core;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.NsxT;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Infrastructures;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Nsx;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Threats;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Infrastructures;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Nsx;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmImages;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmScenario;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Threats;
using Daldario.Viis.Tasks.Core;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Persistence;
using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using Daldario.Virtualization.Core;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization3.Core;
using Daldario.Virtualization3.Core.Tasks;
using Daldario.Virtualization3.Core.Tasks.Configure;
using Daldario.Virtualization3.Core.Tasks.Configure.OpenStack;
using Daldario.Virtualization3.Core.Tasks.Delete;
using Daldario.Virtualization3.Core.Tasks.Delete.OpenStack;
using Daldario.Virtualization3.Core.Tasks.Deploy;
using Daldario.Virtualization3.Core.Tasks.Deploy.OpenStack;
using Daldario.Virtualization3.Interfaces;
using HostStandIns;
using HttpUtilities;
using IntegrationServer.Tests.Persistence;
using IntegrationServer.Tests.WebApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TreeStorage.Interfaces;
using Users.Interfaces;
using Xunit;
using SessionUser = Daldario.VIIS.Authorization.Models.User;

namespace IntegrationServer.Tests.Infrastructures;

/// <summary>
/// The service as 079 joins the infrastructure parts: WebApiHost (Startup's web part and 084's
/// authentication) with the registrations of ServiceExtensions.InitializeServices for them
/// (AddTaskBlueprint, AddVirtualization, the infrastructure and SVM managers, AddSsl, AddTasks) and
/// AddBlueprints' 060 blueprints, started in Startup.StartInternalComponents' order, over the test
/// database. The vCenter stand-in is the hypervisor; its certificate is trusted by a rule in the
/// program's SSL rules. When 079 builds, its host replaces this file.
/// </summary>
public sealed class InfrastructureApi : IDisposable
{
    public const string User = "administrator@vsphere.local", Password = "Vc-pass1";
    private const string ClientIp = "10.1.2.3";
    private readonly TestDatabase _database = new();
    private readonly string _admin = "admin-" + Guid.NewGuid().ToString("N")[..8];
    private readonly AuthenticationHeaderValue _bearer;

    public InfrastructureApi()
    {
        VCenter = StandInHost.Start("vcenter", 0, $"--vcenter:user={User}", $"--vcenter:password={Password}", "--vcenter:https=true");
        Host = new WebApiHost(_database, AddServices);
        var services = Host.Services;
        services.GetRequiredService<SslRulesManager>().SetRule(new SslRule("127.0.0.1", VCenter.Services.GetRequiredService<X509Certificate2>().Thumbprint));
        HttpClientHandlerFactory.Initialize(services.GetRequiredService<ICertificateValidator>(), services.GetRequiredService<IConfigDataProvider>(),
            services.GetRequiredService<IComponentLogger>());
        services.GetRequiredService<IInfrastructuresManager>().Initialize();
        services.GetRequiredService<ITaskBlueprintContainer>().Initialize();
        services.GetRequiredService<ITaskManager>().Initialize();
        services.GetRequiredService<ISvmManager>().Initialize();
        services.GetRequiredService<ISvmImageManager>().Initialize();

        var salt = Utils.MakeCryptoGuid().ToString();
        services.GetRequiredService<IUsersDataProvider>().CreateUser(new global::Persistence.NHibernateDatabase.Scheme.Models.Users.User
        {
            Name = _admin, Roles = "Admin", Salt = salt, SaltedPasswordHash = Utils.GetSha256Hash("Pa55-word" + salt)
        });
        _bearer = new AuthenticationHeaderValue("Bearer", services.GetRequiredService<ISessionTokenService>()
            .CreateSessionTokens(new SessionUser { Name = _admin, Ip = ClientIp }).AccessToken.Value);
    }

    public WebApplication VCenter { get; }

    public string VCenterAddress => $"127.0.0.1:{new Uri(StandInHost.Address(VCenter)).Port}";

    public WebApiHost Host { get; }

    public string Folder { get; } = Directory.CreateTempSubdirectory("viis-infra-").FullName;

    public T Get<T>() => Host.Services.GetRequiredService<T>();

    private void AddServices(IServiceCollection services)
    {
        services.AddSingleton<IConfigDataProvider>(new ConfigDataProvider(new ConfigReader(new ConfigurationBuilder().AddInMemoryCollection(
            new Dictionary<string, string>
            {
                ["Server:Address"] = "http://127.0.0.1:7271", ["Db:MainDatabasePath"] = _database.Path, ["Db:ProtectionPeriodsDatabasePath"] = Path.Combine(Folder, "periods.db"),
                ["Multitenancy:ProtectionPeriodsReportsFolderPath"] = Folder, ["Deployment:SvmImagesFolderPath"] = Folder,
                ["Logging:NLog:targets:ServiceLog:fileName"] = "/tmp/s.log", ["Logging:NLog:targets:SvmManagementLog:fileName"] = "/tmp/m.log",
                ["Behaviours:HypervisorsWithUpdatesSupportedPollIntervalSeconds"] = "1", ["Behaviours:InfrastructuresReconnectIntervalSeconds"] = "1"
            }).Build(), ComponentLogger.CreateEmptyLogger()), ComponentLogger.CreateEmptyLogger()));
        services.AddSingleton<IEventAggregator, EventAggregator>();
        // The program's IEncryptionService (071's FactoryDistributedEncryptor) stops at the withheld key
        // material (DESIGN.md); the infrastructure and NSX-T storages encrypt credentials with this one.
        services.AddSingleton<IEncryptionService, ReversingEncryption>();
        services.AddSingleton<ITreeStorage, global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage>();

        services.AddSingleton(provider => new ServiceProviderBlueprintInstantiator(provider, false));
        services.AddSingleton<ITaskBlueprintInstantiator>(s => s.GetService<ServiceProviderBlueprintInstantiator>());
        services.AddSingleton<ITaskStageBlueprintInstantiator>(s => s.GetService<ServiceProviderBlueprintInstantiator>());
        services.AddSingleton<ITaskBlueprintContainer, TaskBlueprintContainer>();

        foreach (var filter in new[]
                 {
                     typeof(ApiV1InfrastructuresControllerExceptionFilterAttribute), typeof(ApiV3InfrastructuresControllerExceptionFilterAttribute),
                     typeof(ApiV1ThreatsControllerExceptionFilterAttribute), typeof(ApiV3ThreatsControllerExceptionFilterAttribute),
                     typeof(ApiV3SvmImagesControllerExceptionFilterAttribute), typeof(SvmScenarioControllerExceptionFilterAttribute),
                     typeof(ApiV3NsxControllerExceptionFilterAttribute), typeof(ApiV1NsxTControllerExceptionFilterAttribute)
                 })
        {
            services.AddSingleton(filter);
        }

        services.AddSingleton<IVirtualizationServiceFacadeFactory, VirtualizationServiceFacadeFactory>();
        services.AddSingleton<Daldario.Virtualization.Interfaces.IInfrastructureFactory, Daldario.Virtualization.Core.InfrastructureFactory>();
        services.AddSingleton<INsxTRepository, NsxTRepository>();
        services.AddSingleton<IIdMappingsCache, IdMappingsCache>();
        services.AddSingleton<INsxManager, NsxManager>();
        services.AddSingleton<Daldario.Virtualization3.Interfaces.IInfrastructureFactory, Daldario.Virtualization3.Core.InfrastructureFactory>();
        services.AddSingleton<IVirtualMachineEncapsulatingAreasInfoProvider, VirtualMachineEncapsulatingAreasInfoProvider>();
        services.AddSingleton<IRemotePortChecker, RemotePortChecker>();

        services.AddSingleton<IInfrastructuresStorage, InfrastructuresStorage>();
        services.AddSingleton<IInfrastructuresManager, InfrastructuresManager>();
        services.AddSingleton<SvmImageManager>();
        services.AddSingleton<ISvmImageManager>(s => s.GetRequiredService<SvmImageManager>());
        services.AddSingleton<ITaskBlueprintProvider>(s => s.GetRequiredService<SvmImageManager>());
        services.AddSingleton<SvmManager>();
        services.AddSingleton<ISvmManager>(s => s.GetRequiredService<SvmManager>());
        services.AddSingleton<ITaskBlueprintProvider>(s => s.GetRequiredService<SvmManager>());

        services.AddSingleton<ICertificateValidator, CertificateValidator>();
        services.AddSingleton(s => new SslRulesManager(s.GetRequiredService<ITreeStorage>().GetOrCreateSubStorage("Certificates"),
            s.GetRequiredService<IComponentLogger>()));
        services.AddSingleton<ISslRulesManager>(s => s.GetRequiredService<SslRulesManager>());
        services.AddSingleton<ICertificateInfoProvider>(s => s.GetRequiredService<SslRulesManager>());
        services.AddSingleton<ISshClientFactory, SshClientFactory>();

        services.AddSingleton<ITasksDataProvider, global::Persistence.NHibernateDatabase.Tasks.TasksDataProvider>();
        services.AddSingleton(s =>
        {
            var settings = s.GetRequiredService<IConfigDataProvider>().Tasks;
            return new TaskManager(s.GetRequiredService<ITaskBlueprintContainer>(), s.GetRequiredService<ServiceProviderBlueprintInstantiator>(),
                s.GetRequiredService<ITasksDataProvider>(), s.GetRequiredService<IComponentLogger>(), settings.MaxRunningTasksNumber,
                settings.MaxQueuedTasksNumber, true, settings.DefaultTaskLifetime, settings.TaskStorageAgeCheckInterval);
        });
        services.AddSingleton<ITaskManager>(s => s.GetRequiredService<TaskManager>());

        foreach (var blueprint in new[]
                 {
                     typeof(ConfigureSvmBlueprint), typeof(OpenStackConfigureSvmBlueprint), typeof(DeleteSvmBlueprint), typeof(OpenStackDeleteSvmBlueprint),
                     typeof(DeploySvmBlueprint), typeof(OpenStackDeploySvmBlueprint), typeof(ExecuteJobBlueprint), typeof(MultipleConfigureSvmBlueprint),
                     typeof(MultipleOpenStackConfigureSvmBlueprint), typeof(MultipleDeleteSvmBlueprint), typeof(MultipleOpenStackDeleteSvmBlueprint),
                     typeof(MultipleDeploySvmBlueprint), typeof(MultipleOpenStackDeploySvmBlueprint), typeof(ValidateSvmImageBlueprint)
                 })
        {
            services.AddTransient(blueprint);
        }
    }

    /// <summary>
    /// A V3 (JSON, bearer) call; the answer's body, if any, parsed.
    /// </summary>
    public async Task<(HttpStatusCode Status, JsonElement Body)> Json(HttpMethod method, string path, object body = null)
    {
        var request = new HttpRequestMessage(method, path) { Headers = { Authorization = _bearer } };
        request.Headers.Add("X-Forwarded-For", ClientIp);
        if (body != null)
        {
            request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        }

        var response = await Host.Server.CreateClient().SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone());
    }

    /// <summary>
    /// A V1 (XML, Basic) call.
    /// </summary>
    public async Task<(HttpStatusCode Status, XElement Body)> Xml(HttpMethod method, string path, string body = null)
    {
        var request = new HttpRequestMessage(method, path) { Headers = { Authorization = HttpUtils.GetBasicAuthHeader(_admin, "Pa55-word") } };
        if (body != null)
        {
            request.Content = new StringContent(body, Encoding.UTF8, "application/xml");
        }

        var response = await Host.Server.CreateClient().SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.Length == 0 ? null : XDocument.Parse(text).Root);
    }

    /// <summary>
    /// The V3 body of an infrastructure on the vCenter stand-in.
    /// </summary>
    public object VCenterDto(string password = Password) => new
    {
        type = "VMWARE", address = VCenterAddress,
        accounts = new { admin = new { name = User, password = Convert.ToBase64String(Encoding.UTF8.GetBytes(password)) } }
    };

    /// <summary>
    /// Adds the vCenter stand-in and waits until both its connections are open.
    /// </summary>
    public async Task<string> AddVCenter()
    {
        var (status, body) = await Json(HttpMethod.Post, "api/3.0/infrastructures", VCenterDto());
        Assert.Equal(HttpStatusCode.OK, status);
        var id = body.GetProperty("infrastructureId").GetString();
        WaitFor(async () =>
        {
            var connection = (await Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}")).Body.GetProperty("connectionInfo");
            return connection.GetProperty("admin").GetProperty("status").GetString() == "CONNECTED" &&
                   connection.GetProperty("readOnly").GetProperty("status").GetString() == "CONNECTED";
        });
        return id;
    }

    public static void WaitFor(Func<Task<bool>> condition)
    {
        for (var i = 0; !condition().Result; i++)
        {
            Assert.True(i < 300, "timed out");
            Thread.Sleep(100);
        }
    }

    public void Dispose()
    {
        Get<ISvmImageManager>().Stop();
        Get<ISvmManager>().Stop();
        Get<IInfrastructuresManager>().Stop();
        Get<ITaskManager>().Stop();
        Host.Dispose();
        VCenter.DisposeAsync().AsTask().Wait();
        _database.Dispose();
        Directory.Delete(Folder, true);
    }

    private sealed class ReversingEncryption : IEncryptionService
    {
        public string Encrypt(string data) => new(data.Reverse().ToArray());

        public string Decrypt(string data) => new(data.Reverse().ToArray());
    }
}
