/*
 * Registers the web service's dependency injection graph as extension methods on
 * IServiceCollection: exception filter attributes, certificate and SSH services, KSC storage,
 * multitenancy, the task manager and its blueprint machinery, virtualization and NSX services,
 * authentication schemes and authorization policies, and database bindings. InitializeServices
 * registers the core singletons and calls AddTaskBlueprint, AddVirtualization, AddMultitenancy,
 * AddSsl, AddKsc and AddTasks. Factory lambdas run only when a service is first resolved, so a
 * dependency can be registered after the service that needs it. Several singletons are exposed
 * under more than one interface by forwarding to the concrete registration, so every interface
 * reaches one shared instance.
 */
using CertificateHelper;
using CertificateHelper.Interfaces;
using Daldario.Ksc.Management.Core;
using Daldario.Ksc.Management.Interfaces;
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
using Daldario.VIIS.Logging;
using Configuration;
using Daldario.VIIS.Modularity;
using Daldario.VIIS.Serialization;
using Daldario.Virtualization.Core;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.MultiTenancy.Core;
using Daldario.Virtualization.MultiTenancy.Core.Common;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Core.Tasks;
using Daldario.Virtualization3.Core;
using Daldario.Virtualization3.Core.Tasks.Configure;
using Daldario.Virtualization3.Core.Tasks.Configure.OpenStack;
using Daldario.Virtualization3.Core.Tasks.Delete;
using Daldario.Virtualization3.Core.Tasks.Delete.OpenStack;
using Daldario.Virtualization3.Core.Tasks.Deploy;
using Daldario.Virtualization3.Core.Tasks.Deploy.OpenStack;
using Daldario.Virtualization3.Core.Tasks;
using Daldario.Virtualization3.Interfaces;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Model.ProtectionPeriods;
using ProtectionPeriods;
using ProtectionPeriods.Tasks;
using SecurityParams;
using TreeStorage.Interfaces;
using TreeStorage.Interfaces.CertificateProvider;
using Users.Interfaces;
using webapi;
using webapi.Controllers.KSC;
using webapi.Controllers.SshConfig;
using webapi.Controllers.SslConfig;
using webapi.Controllers.MultiTenancy;
using webapi.Controllers.Tasks;
using webapi.Middleware.Authentication;
using webapi.SettingsConfiguration;
using webapi.SettingsConfiguration.ExternalProviders;
using webapi.SettingsConfiguration.ExternalProviders.FileProvider;

namespace ViisLaService
{
    /// <summary>
    /// Static holder of the registration extension methods; it keeps no state of its own, and every
    /// method only adds descriptors to the collection passed in.
    /// </summary>
    public static class ServiceExtensions
    {
        #region Adding functional services

        #region ConfigureSslSettings and ConfigureSshSettings requests

        /// <summary>
        /// Method for initialization of SSL services schema required for processing /api/v1/sshconfigs and /api/v3/sshconfigs endpoints.
        /// </summary>
        /// <param name="serviceCollection">Used to specify contracts to services.</param>
        public static void AddSsl(this IServiceCollection serviceCollection)
        {
            // Filter attributes are registered as singletons so that anything resolving them from
            // the container gets one shared instance per type.
            serviceCollection.AddSingleton<ApiV1SslConfigControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<ApiV3SslConfigControllerExceptionFilterAttribute>();

            serviceCollection.AddSingleton<ApiV1SshControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<ApiV3SshControllerExceptionFilterAttribute>();

            // Validator, rules provider and info parser are registered as separate singletons, so
            // any one of them can be replaced without touching the others.
            serviceCollection.AddSingleton<ICertificateValidator, CertificateValidator>();
            serviceCollection.AddSingleton<ICertificateValidationRulesProvider, CertificateValidationRulesProvider>();
            serviceCollection.AddSingleton<ICertificateValidationInfoParser, CertificateValidationInfoParser>();

            // The manager is built by hand because it takes the "Certificates" sub-storage of the
            // root tree storage rather than the root itself. The sub-storage is fetched or created
            // on first resolution, not at registration.
            serviceCollection.AddSingleton<SslRulesManager>(s =>
            {
                var logger = s.GetRequiredService<IComponentLogger>();
                var rootStorage = s.GetRequiredService<ITreeStorage>();
                return new SslRulesManager(rootStorage.GetOrCreateSubStorage("Certificates"), logger);
            });
            // Forwarding to the concrete registration keeps ISslRulesManager and
            // ICertificateInfoProvider on the same SslRulesManager instance. A plain type mapping
            // would let the container build a separate instance with its own state.
            serviceCollection.AddSingleton<ISslRulesManager, SslRulesManager >(s => s.GetRequiredService<SslRulesManager>());
            serviceCollection.AddSingleton<ICertificateInfoProvider, SslRulesManager>(s =>
            {
                return s.GetRequiredService<SslRulesManager>();
            });
            // The SSH client factory is registered alongside the SSL services because the same
            // region also serves the SSH configuration endpoints.
            serviceCollection.AddSingleton<ISshClientFactory, SshClientFactory>();
        }

        #endregion

        #region Ksc's requests

        /// <summary>
        /// Method for initialization of Ksc services schema.
        /// </summary>
        /// <param name="serviceCollection">Used to specify contracts to services.</param>
        public static void AddKsc(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<ApiV1KscControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<ApiV3KscControllerExceptionFilterAttribute>();

            // KSC settings live in the "Config" sub-storage of the tree storage and go through
            // IEncryptionService, which InitializeServices builds over the main database session
            // factory. Resolving IKscStorage therefore also opens that factory.
            serviceCollection.AddSingleton<IKscStorage>(s =>
            {
                var rootStorage = s.GetRequiredService<ITreeStorage>();
                var storage = rootStorage.GetOrCreateSubStorage("Config");
                var encryptionService = s.GetRequiredService<IEncryptionService>();
                var logger = s.GetRequiredService<IComponentLogger>();
                return new KscStorage(storage, encryptionService, logger);
            });

            // The concrete KscManager is the one singleton; the next registration forwards
            // IKscManager to it so both names share state.
            serviceCollection.AddSingleton<KscManager>();
            serviceCollection.AddSingleton<IKscManager>(s => s.GetRequiredService<KscManager>());
        }

        #endregion

        #region Multitenancy requests

        /// <summary>
        /// Method for initialization of MultitenancyService services schema required for processing /api/v2/multitenancy endpoint.
        /// </summary>
        /// <param name="serviceCollection">Used to specify contracts to services.</param>
        public static void AddMultitenancy(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<ApiV2VirtualizationMultiTenancyControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<ApiV3VirtualizationMultiTenancyControllerExceptionFilterAttribute>();

            // The lock service is a separate singleton, so every component that resolves
            // IMultiTenancyLockService shares the same lock state.
            serviceCollection.AddSingleton<IMultiTenancyLockService, MultiTenancyLockService>();

            // One MultiTenancyManager instance backs the concrete type and four interfaces. The
            // forwarding lambdas resolve it lazily on each first request.
            serviceCollection.AddSingleton<MultiTenancyManager>();
            serviceCollection.AddSingleton<IMultiTenancyManager>(s => s.GetRequiredService<MultiTenancyManager>());
            // ITaskBlueprintProvider is registered several times across this class. Resolving
            // IEnumerable<ITaskBlueprintProvider> returns every registration in order, while a
            // single resolve returns only the last one added.
            serviceCollection.AddSingleton<ITaskBlueprintProvider>(s => s.GetRequiredService<MultiTenancyManager>());
            // These two resolve through IMultiTenancyManager and cast back with "as". They share
            // the singleton only while IMultiTenancyManager maps to MultiTenancyManager; otherwise
            // the cast yields null.
            serviceCollection.AddSingleton<IMultitenancyStorage>(s => s.GetRequiredService<IMultiTenancyManager>() as MultiTenancyManager);
            serviceCollection.AddSingleton<IMultiTenancyImplNotificationSink>(s => s.GetRequiredService<IMultiTenancyManager>() as MultiTenancyManager);
            serviceCollection.AddSingleton<IMultiTenancyCache, MultiTenancyCache>();
        }

        #endregion

        #region Tasks requests

        /// <summary>
        /// Method for initialization of Tasks services schema required for processing /api/v2/tasks endpoint.
        /// </summary>
        /// <param name="serviceCollection">Used to specify contracts to services.</param>
        public static void AddTasks(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<ApiV2TasksControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<ApiV3TasksControllerExceptionFilterAttribute>();

            // Task records are persisted through the NHibernate data provider, which depends on
            // the database bindings added by AddBindings.
            serviceCollection.AddSingleton<ITasksDataProvider, Persistence.NHibernateDatabase.Tasks.TasksDataProvider>();

            // The task manager is built by hand so queue limits, default task lifetime and storage
            // age check interval come from IConfigDataProvider. Those values are read once, when
            // the singleton is first resolved, so later configuration changes do not reach it.
            serviceCollection.AddSingleton<TaskManager>(s =>
            {
                var taskDataProvider = s.GetRequiredService<ITasksDataProvider>();
                var taskBlueprintDictionary = s.GetRequiredService<ITaskBlueprintContainer>();
                // This resolves the concrete instantiator registered in AddTaskBlueprint. AddTasks
                // must therefore be paired with AddTaskBlueprint in the same collection, or
                // GetRequiredService throws on first use.
                var taskBlueprintInstantiator = s.GetRequiredService<ServiceProviderBlueprintInstantiator>();
                var configProvider = s.GetRequiredService<IConfigDataProvider>();
                var logger = s.GetRequiredService<IComponentLogger>();

                return new TaskManager(taskBlueprintDictionary, taskBlueprintInstantiator, taskDataProvider, logger,
                    configProvider.Tasks.MaxRunningTasksNumber, configProvider.Tasks.MaxQueuedTasksNumber, true,
                    configProvider.Tasks.DefaultTaskLifetime, configProvider.Tasks.TaskStorageAgeCheckInterval);
            });

            // ITaskManager forwards to the concrete TaskManager singleton so both names reach the
            // same queues.
            serviceCollection.AddSingleton<ITaskManager>(s => s.GetRequiredService<TaskManager>());
        }

        /// <summary>
        /// Method for initialization of TaskBlueprint services schema required for processing /api/v2/tasks endpoint.
        /// </summary>
        /// <param name="serviceCollection">Used to specify contracts to services.</param>
        public static void AddTaskBlueprint(this IServiceCollection serviceCollection)
        {
            // The factory passes in the provider it is called with, which for a singleton is the
            // root provider, so the instantiator resolves blueprint types from the root container.
            serviceCollection.AddSingleton(provider => new ServiceProviderBlueprintInstantiator(provider, false));

            // Both instantiator interfaces forward to the single concrete instance registered just
            // above. GetService returns null only if that registration were removed.
            serviceCollection.AddSingleton<ITaskBlueprintInstantiator>(
                s => s.GetService<ServiceProviderBlueprintInstantiator>());

            serviceCollection.AddSingleton<ITaskStageBlueprintInstantiator>(
                s => s.GetService<ServiceProviderBlueprintInstantiator>());

            // The blueprint container is a plain singleton and is resolved by the TaskManager
            // factory in AddTasks.
            serviceCollection.AddSingleton<ITaskBlueprintContainer, TaskBlueprintContainer>();
        }

        #endregion

        #region Blueprint Requests

        /// <summary>
        /// Method for registration of task blueprints.
        /// </summary>
        /// <param name="serviceCollection">Used to specify contracts to services.</param>
        public static void AddBlueprints(this IServiceCollection serviceCollection)
        {
            // Blueprints are transient, so each resolution through the instantiator yields a fresh
            // object with no state shared between tasks.
            serviceCollection.AddTransient<CreateTenantBlueprint>();
            serviceCollection.AddTransient<CreateSimpleTenantBlueprint>();
            // The stages of the tenant tasks are resolved again to roll them back.
            serviceCollection.AddTransient<CreateDbEntriesStageBlueprint>();
            serviceCollection.AddTransient<CreateMultiTenancyGroupStageBlueprint>();
            serviceCollection.AddTransient<CreateTenantGroupStageBlueprint>();
            serviceCollection.AddTransient<CreateVKscStageBlueprint>();
            serviceCollection.AddTransient<CreateVKscUserStageBlueprint>();

            // The protection report blueprint sits beside the tenant and SVM blueprints so all
            // task types resolve from the same container.
            serviceCollection.AddTransient<SaveProtectionReportToFileBlueprint>();

            // Each SVM configure, delete and deploy blueprint has an OpenStack counterpart, and
            // each single-target blueprint has a Multiple variant. Adding a new SVM operation
            // means adding every variant it needs.
            serviceCollection.AddTransient<ConfigureSvmBlueprint>();
            serviceCollection.AddTransient<OpenStackConfigureSvmBlueprint>();
            serviceCollection.AddTransient<DeleteSvmBlueprint>();
            serviceCollection.AddTransient<OpenStackDeleteSvmBlueprint>();
            serviceCollection.AddTransient<DeploySvmBlueprint>();
            serviceCollection.AddTransient<OpenStackDeploySvmBlueprint>();
            serviceCollection.AddTransient<ExecuteJobBlueprint>();
            serviceCollection.AddTransient<MultipleConfigureSvmBlueprint>();
            serviceCollection.AddTransient<MultipleOpenStackConfigureSvmBlueprint>();
            serviceCollection.AddTransient<MultipleDeleteSvmBlueprint>();
            serviceCollection.AddTransient<MultipleOpenStackDeleteSvmBlueprint>();
            serviceCollection.AddTransient<MultipleDeploySvmBlueprint>();
            serviceCollection.AddTransient<MultipleOpenStackDeploySvmBlueprint>();

            // These tenant activation, deletion and SVM image validation blueprints are transient
            // like the rest.
            serviceCollection.AddTransient<ActivateTenantBlueprint>();
            serviceCollection.AddTransient<DeleteTenantTaskBlueprint>();
            serviceCollection.AddTransient<ValidateSvmImageBlueprint>();
        }

        #endregion
        #region Virtualization requests

        /// <summary>
        /// Method for initialization of Virtualization services schema.
        /// </summary>
        /// <param name="serviceCollection">Used to specify contracts to services.</param>
        public static void AddVirtualization(this IServiceCollection serviceCollection)
        {
            // These filter attributes cover the infrastructure, threat, SVM image and SVM scenario
            // controllers.
            serviceCollection.AddSingleton<ApiV1InfrastructuresControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<ApiV3InfrastructuresControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<ApiV1ThreatsControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<ApiV3ThreatsControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<ApiV3SvmImagesControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<SvmScenarioControllerExceptionFilterAttribute>();

            // Two IInfrastructureFactory interfaces exist, one in each of two imported namespaces,
            // so both registrations use fully qualified names; the short name would be ambiguous.
            serviceCollection.AddSingleton<IVirtualizationServiceFacadeFactory, VirtualizationServiceFacadeFactory>();
            serviceCollection.AddSingleton<Daldario.Virtualization.Interfaces.IInfrastructureFactory, Daldario.Virtualization.Core.InfrastructureFactory>();
            serviceCollection.AddSingleton<ApiV3NsxControllerExceptionFilterAttribute>();
            serviceCollection.AddSingleton<ApiV1NsxTControllerExceptionFilterAttribute>();
            
            // The NSX-T repository, the ID mapping cache and the NSX manager are singletons, so
            // cached mappings persist for the life of the container.
            serviceCollection.AddSingleton<INsxTRepository, NsxTRepository>();
            serviceCollection.AddSingleton<IIdMappingsCache, IdMappingsCache>();
            serviceCollection.AddSingleton<INsxManager, NsxManager>();
            serviceCollection.AddSingleton<Daldario.Virtualization3.Interfaces.IInfrastructureFactory, Daldario.Virtualization3.Core.InfrastructureFactory>();
            // Both the encapsulating-areas info provider and the port checker are shared
            // singletons.
            serviceCollection.AddSingleton<IVirtualMachineEncapsulatingAreasInfoProvider, VirtualMachineEncapsulatingAreasInfoProvider>();
            serviceCollection.AddSingleton<IRemotePortChecker, RemotePortChecker>();
        }

        #endregion
        #endregion

        #region Initializing platform dependent services

        /// <summary>
        /// Only the accounts settings provider is registered here. It is built with a new
        /// JsonSerializer and a fixed directory path, so it does not depend on any configured path.
        /// </summary>
        public static void InitializePlatformDependentServices(this IServiceCollection serviceCollection)
        {
            //Settings configuration logic could make sense only hostside
            serviceCollection.AddSingleton<IAccountsExternalSettingsProvider>(s
                => new FileAccountsSettingsProvider(
                    s.GetRequiredService<IComponentLogger>(),
                    new JsonSerializer(),
                    "/var/opt/daldario/viis/common"));
        }

        /// <summary>
        /// Used only for platform dependent api workaround.
        /// </summary>
        public static IServiceCollection AddPlatfromDependentAuthentication(
            this IServiceCollection serviceCollection)
        {
            // Five schemes are added with no default scheme. Controllers select schemes through
            // the policies defined in AddPlatfromDependentAuthorization, which name them by
            // string.
            serviceCollection.AddAuthentication().AddSessionTokenAuthenticationSchema()
                .AddBasicAuthenticationSchema()
                .AddJwtAccessTokenAuthenticationSchema()
                .AddJwtRefreshTokenAuthenticationSchema()
                .AddGuestAuthenticationSchema();

            // Returns the collection so calls can be chained.
            return serviceCollection;
        }

        /// <summary>
        /// Used only for platform dependent api workaround.
        /// </summary>
        public static IServiceCollection AddPlatfromDependentAuthorization(this IServiceCollection serviceCollection)
        {
            // Every policy lists GuestAuthentication and requires an authenticated user; a request
            // passes if any listed scheme authenticates it. For example, a request carrying only
            // Basic credentials satisfies V1AuthPolicy, V1AuthNoSessionCookiePolicy and
            // AllSchemesPolicy, but not V3AuthPolicy or RefreshTokenPolicy. Each scheme string
            // must match a registered scheme name, or authentication fails at request time.
            serviceCollection.AddAuthorization(options =>
            {
                options.AddPolicy("V3AuthPolicy", policy =>
                {
                    policy.AuthenticationSchemes.Add("Bearer");
                    policy.AuthenticationSchemes.Add("GuestAuthentication");
                    policy.RequireAuthenticatedUser();
                });

                // Only the refresh token scheme (plus guest) is listed, so an access token alone
                // does not satisfy this policy.
                options.AddPolicy("RefreshTokenPolicy", policy =>
                {
                    policy.AuthenticationSchemes.Add("RefreshTokenAuthentication");
                    policy.AuthenticationSchemes.Add("GuestAuthentication");
                    policy.RequireAuthenticatedUser();
                });

                options.AddPolicy("V1AuthPolicy", policy =>
                {
                    policy.AuthenticationSchemes.Add("SessionTokenAuthentication");
                    policy.AuthenticationSchemes.Add("BasicAuthentication");
                    policy.AuthenticationSchemes.Add("GuestAuthentication");
                    policy.RequireAuthenticatedUser();
                });

                // This is V1AuthPolicy without the session token scheme, so a session cookie by
                // itself does not authenticate endpoints under this policy.
                options.AddPolicy("V1AuthNoSessionCookiePolicy", policy =>
                {
                    policy.AuthenticationSchemes.Add("BasicAuthentication");
                    policy.AuthenticationSchemes.Add("GuestAuthentication");
                    policy.RequireAuthenticatedUser();
                });

                // This is the widest policy: session token, basic and bearer are all accepted,
                // along with guest.
                options.AddPolicy("AllSchemesPolicy", policy =>
                {
                    policy.AuthenticationSchemes.Add("SessionTokenAuthentication");
                    policy.AuthenticationSchemes.Add("BasicAuthentication");
                    policy.AuthenticationSchemes.Add("Bearer");
                    policy.AuthenticationSchemes.Add("GuestAuthentication");
                    policy.RequireAuthenticatedUser();
                });
            });

            return serviceCollection;
        }

        #endregion

        #region Initialization methods

        /// <summary>
        /// Both database paths are captured by the factory lambdas, so the session factories are
        /// created from them only on first resolution. InitializeServices and AddTasks resolve
        /// IConfigDataProvider and NHibernate.ISessionFactory, so AddBindings must be applied to
        /// the same collection before the provider is used.
        /// </summary>
        public static void AddBindings(this IServiceCollection serviceCollection, string mainDatabasePath,
            string periodsDatabasePath)
        {
            serviceCollection.AddSingleton<IConfigReader, ConfigReader>();
            serviceCollection.AddSingleton<IConfigDataProvider, ConfigDataProvider>();
            serviceCollection.AddSingleton<ISecurityParametersProvider, SecurityParametersProvider>();
            // The main database factory takes the security parameters provider; the protection
            // periods database factory takes only the path and the logger.
            serviceCollection.AddSingleton<NHibernate.ISessionFactory>(s => Persistence.NHibernateDatabase.Manager.DatabaseFactory.CreateMainDb(
                mainDatabasePath, s.GetRequiredService<ISecurityParametersProvider>(),
                s.GetRequiredService<IComponentLogger>()));
            serviceCollection.AddSingleton<IProtectionPeriodsSessionFactory>(s =>
                Persistence.NHibernateDatabase.Manager.DatabaseFactory.CreateProtectionPeriodsDb(periodsDatabasePath,
                    s.GetRequiredService<IComponentLogger>()));
            // The boards, tenants and users data providers are all NHibernate-backed singletons.
            serviceCollection
                .AddSingleton<Boards.Interfaces.IBoardsDataProvider, Persistence.NHibernateDatabase.Boards.CachingBoardsDataProvider>();
            serviceCollection
                .AddSingleton<ITenantsDataProvider, Persistence.NHibernateDatabase.Multitenancy.TenantsDataProvider>();
            serviceCollection
                .AddSingleton<IUsersDataProvider, Persistence.NHibernateDatabase.Users.UsersDataProvider>();
        }

        /// <summary>
        /// The logger argument is used directly for the trace calls and is also registered as the
        /// container's IComponentLogger further down. The factories above can resolve it because
        /// they run only after the provider is built.
        /// </summary>
        public static void InitializeServices(this IServiceCollection services, IComponentLogger logger)
        {
            logger.Trace($"Core initialization started");

            // api filters
            services.AddSingleton<ApiV1DefaultExceptionFilterAttribute>();
            services.AddSingleton<ApiV3DefaultExceptionFilterAttribute>();

            services.AddSingleton<IEventAggregator, EventAggregator>();

            // The encryption service is built over the main database session factory registered in
            // AddBindings, so resolving it also creates that factory.
            services.AddSingleton<IEncryptionService>(s => new Persistence.NHibernateDatabase.Manager.FactoryDistributedEncryptor(s.GetRequiredService<NHibernate.ISessionFactory>()));

            // The root tree storage is the source of the "Certificates" and "Config" sub-storages
            // used by AddSsl and AddKsc.
            services.AddSingleton<ITreeStorage, Persistence.NHibernateDatabase.TreeStorage.TreeStorage>();
            services.AddSingleton<IDerCertificateProvider, DerCertificateProvider>();

            services.AddSingleton<ICertificatesExternalSettingsProvider>(s =>
                new FileCertificatesSettingsProvider(s.GetRequiredService<IComponentLogger>()));

            services.AddSingleton<IViisSettingsConfigurator, ViisSettingsConfigurator>();

            // AddTaskBlueprint is called here and AddTasks later; the order does not matter for
            // resolution, but both must run.
            AddTaskBlueprint(services);

            AddVirtualization(services);

            // ProtectionPeriodsManager is exposed as its concrete type, as
            // IProtectionPeriodsManager and as a blueprint provider, all through one instance.
            services.AddSingleton<ProtectionPeriodsManager>();
            services.AddSingleton<IProtectionPeriodsManager>(s => s.GetRequiredService<ProtectionPeriodsManager>());
            services.AddSingleton<ITaskBlueprintProvider>(s => s.GetRequiredService<ProtectionPeriodsManager>());

            services.AddSingleton<IFileSystem, FileSystem>();
            AddMultitenancy(services);

            // The generic type is inferred as IComponentLogger from the parameter. The container
            // does not dispose an instance it was handed.
            services.AddSingleton(logger);
            services.AddSingleton<IInfrastructuresStorage, InfrastructuresStorage>();
            services.AddSingleton<IInfrastructuresManager, InfrastructuresManager>();
            // SvmImageManager and SvmManager follow the same forwarding pattern. Because
            // SvmManager's ITaskBlueprintProvider registration comes last, a single resolve of
            // ITaskBlueprintProvider returns SvmManager.
            services.AddSingleton<SvmImageManager>();
            services.AddSingleton<ISvmImageManager>(s => s.GetRequiredService<SvmImageManager>());
            services.AddSingleton<ITaskBlueprintProvider>(s => s.GetRequiredService<SvmImageManager>());
            services.AddSingleton<SvmManager>();
            services.AddSingleton<ISvmManager>(s => s.GetRequiredService<SvmManager>());
            services.AddSingleton<ITaskBlueprintProvider>(s => s.GetRequiredService<SvmManager>());
            

            // The SSL, KSC and task services are added last, after the tree storage, encryption
            // service and blueprint instantiator they resolve.
            AddSsl(services);
            AddKsc(services);
            AddTasks(services);

            logger.Trace($"Core initialization completed");
        }

        #endregion
    }
}
