using Configuration;
using Daldario.Ksc.Management.Core;
using Daldario.Ksc.Management.Interfaces;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Tasks.Core;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Extensions;
using Daldario.Viis.Tasks.Interfaces.Persistence;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using Daldario.Virtualization.MultiTenancy.Core;
using Daldario.Virtualization.MultiTenancy.Core.Common;
using Daldario.Virtualization.MultiTenancy.Core.Tasks;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using IntegrationServer.Tests.Persistence;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Model.ProtectionPeriods;
using Persistence.NHibernateDatabase.Manager;
using Persistence.NHibernateDatabase.Multitenancy;
using ProtectionPeriods;
using ProtectionPeriods.Tasks;
using TreeStorage.Interfaces;

namespace IntegrationServer.Tests.MultiTenancy;

/// <summary>
/// The tenant, KSC, task and protection-period services registered as 079's ServiceExtensions
/// (AddBindings, InitializeServices, AddTaskBlueprint, AddTasks, AddKsc, AddMultitenancy, AddBlueprints)
/// register them, over the main database as the program creates it; Start initializes them as
/// Startup.StartInternalComponents does.
/// </summary>
public sealed class TenantServices : IDisposable
{
    private readonly TestDatabase _database = new();

    public TenantServices()
    {
        var logger = ComponentLogger.CreateEmptyLogger();
        var services = new ServiceCollection();
        services.AddSingleton(logger);
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Db:MainDatabasePath"] = _database.Path, ["Db:ProtectionPeriodsDatabasePath"] = Path.Combine(Folder, "periods.db"),
            ["Multitenancy:ProtectionPeriodsReportsFolderPath"] = Path.Combine(Folder, "reports"), ["Deployment:SvmImagesFolderPath"] = Folder,
            ["Logging:NLog:targets:ServiceLog:fileName"] = "/tmp/s.log", ["Logging:NLog:targets:SvmManagementLog:fileName"] = "/tmp/m.log",
            ["Ksc:ReconnectIntervalSeconds"] = "1"
        }).Build());
        services.AddSingleton<IConfigReader, ConfigReader>();
        services.AddSingleton<IConfigDataProvider, ConfigDataProvider>();
        services.AddSingleton(_database.SessionFactory);
        services.AddSingleton(s => DatabaseFactory.CreateProtectionPeriodsDb(Path.Combine(Folder, "periods.db"), logger));
        services.AddSingleton<ITenantsDataProvider, TenantsDataProvider>();
        // The program's IEncryptionService (071's FactoryDistributedEncryptor) stops at the withheld key
        // material (DESIGN.md); KscStorage encrypts the KSC connection settings with this one instead.
        services.AddSingleton<IEncryptionService, ReversingEncryption>();
        services.AddSingleton<ITreeStorage, global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage>();

        services.AddSingleton(provider => new ServiceProviderBlueprintInstantiator(provider, false));
        services.AddSingleton<ITaskBlueprintInstantiator>(s => s.GetService<ServiceProviderBlueprintInstantiator>());
        services.AddSingleton<ITaskStageBlueprintInstantiator>(s => s.GetService<ServiceProviderBlueprintInstantiator>());
        services.AddSingleton<ITaskBlueprintContainer, TaskBlueprintContainer>();

        services.AddSingleton<ProtectionPeriodsManager>();
        services.AddSingleton<IProtectionPeriodsManager>(s => s.GetRequiredService<ProtectionPeriodsManager>());
        services.AddSingleton<ITaskBlueprintProvider>(s => s.GetRequiredService<ProtectionPeriodsManager>());
        // 033's InfrastructuresManager is not in the build yet; only UpdateAgentProtectionPeriods asks it, for agents
        // missing from the VMs it is given.
        services.AddSingleton<IInfrastructuresManager>(_ => null);
        services.AddSingleton<IFileSystem, FileSystem>();

        services.AddSingleton<IMultiTenancyLockService, MultiTenancyLockService>();
        services.AddSingleton<MultiTenancyManager>();
        services.AddSingleton<IMultiTenancyManager>(s => s.GetRequiredService<MultiTenancyManager>());
        services.AddSingleton<ITaskBlueprintProvider>(s => s.GetRequiredService<MultiTenancyManager>());
        services.AddSingleton<IMultitenancyStorage>(s => s.GetRequiredService<IMultiTenancyManager>() as MultiTenancyManager);
        services.AddSingleton<IMultiTenancyImplNotificationSink>(s => s.GetRequiredService<IMultiTenancyManager>() as MultiTenancyManager);
        services.AddSingleton<IMultiTenancyCache, MultiTenancyCache>();

        services.AddSingleton<IKscStorage>(s => new KscStorage(s.GetRequiredService<ITreeStorage>().GetOrCreateSubStorage("Config"),
            s.GetRequiredService<IEncryptionService>(), s.GetRequiredService<IComponentLogger>()));
        services.AddSingleton<KscManager>();
        services.AddSingleton<IKscManager>(s => s.GetRequiredService<KscManager>());

        // 079 registers 074's TasksDataProvider, not in the build yet; 043's StubTaskStorage stands in for it.
        services.AddSingleton<ITasksDataProvider, StubTaskStorage>();
        services.AddSingleton(s => new TaskManager(s.GetRequiredService<ITaskBlueprintContainer>(),
            s.GetRequiredService<ServiceProviderBlueprintInstantiator>(), s.GetRequiredService<ITasksDataProvider>(), logger,
            15, 1000, true, TimeSpan.FromHours(1), TimeSpan.FromHours(1)));
        services.AddSingleton<ITaskManager>(s => s.GetRequiredService<TaskManager>());

        services.AddTransient<CreateTenantBlueprint>().AddTransient<CreateSimpleTenantBlueprint>()
            .AddTransient<SaveProtectionReportToFileBlueprint>().AddTransient<ActivateTenantBlueprint>().AddTransient<DeleteTenantTaskBlueprint>();
        // 051's stage blueprints, resolved during rollback: 079's AddBlueprints lacks them.
        services.AddTransient<CreateDbEntriesStageBlueprint>().AddTransient<CreateMultiTenancyGroupStageBlueprint>()
            .AddTransient<CreateTenantGroupStageBlueprint>().AddTransient<CreateVKscStageBlueprint>().AddTransient<CreateVKscUserStageBlueprint>();
        Provider = services.BuildServiceProvider();
    }

    public string Folder { get; } = Directory.CreateTempSubdirectory("viis-mt-").FullName;

    public ServiceProvider Provider { get; }

    public T Get<T>() => Provider.GetRequiredService<T>();

    public void Start()
    {
        Get<ITaskBlueprintContainer>().Initialize();
        Get<ITaskManager>().Initialize();
        Get<IProtectionPeriodsManager>().Initialize();
        Get<IKscManager>().Initialize();
        Get<IMultiTenancyManager>().Initialize();
    }

    public async Task<TaskInfo> Finished(TaskInfo task)
    {
        await Get<ITaskManager>().WaitForCompletionAsync(task.Id).WaitAsync(TimeSpan.FromSeconds(30));
        return Get<ITaskManager>().GetTask(task.Id);
    }

    public void Dispose()
    {
        Get<IProtectionPeriodsManager>().Stop();
        Get<IKscManager>().Stop();
        Provider.Dispose();
        _database.Dispose();
        Directory.Delete(Folder, true);
    }

    private class ReversingEncryption : IEncryptionService
    {
        public string Encrypt(string data) => new(data.Reverse().ToArray());

        public string Decrypt(string data) => new(data.Reverse().ToArray());
    }
}
