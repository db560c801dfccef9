/*
 * Builds a typed snapshot of the service's settings from an IConfigReader. The constructor fills
 * one model object per settings group, then fails if any required key was missing, then subscribes
 * to configuration reloads. Parsing, default fallback and missing-key bookkeeping all come from
 * ConfigDataProviderBase, so every group is read through the same helpers and shares that base's
 * list of missing keys. After construction only Svm.DisableDeployRollback is refreshed on reload,
 * and every other value stays as it was read at startup. Dispose ends the reload subscription, and
 * ToString renders the whole snapshot as indented JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using Configuration.Settings;
using Daldario.Virtualization.Common;
using Daldario.VIIS.Logging;
using OpenstackClient.Model;

namespace Configuration
{
    public class ConfigDataProvider : ConfigDataProviderBase, IConfigDataProvider, IDisposable
    {
        /// <summary>
        /// Fallback when the key is absent or unparsable. Because SslProtocols is a flags enum, a
        /// configured value such as "Tls12, Tls13" parses to the combined flags.
        /// </summary>
        private const SslProtocols DefaultServerSslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
        private const SslProtocols DefaultClientSslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
        /// <summary>
        /// Fallback HTTP protocol setting used when Server:AvailableHttpProtocols is blank or does
        /// not parse.
        /// </summary>
        private const HttpProtocolsSettings DefaultHttpProtocols = HttpProtocolsSettings.Http1;
        /// <summary>
        /// Handle returned by the config reader's subscription; disposing it stops the reload
        /// callback that rewrites Svm.DisableDeployRollback.
        /// </summary>
        private readonly IDisposable _onChangeHandler;

        public Model.IServerConfigDataProvider Server { get; private set; }

        public Model.IBehavioursConfigDataProvider Behaviours { get; private set; }

        /// <summary>
        /// The setter is internal rather than private, so other code in this assembly can replace
        /// the Svm object. The reload callback writes to whichever instance is here when it fires.
        /// </summary>
        public Model.ISvmConfigDataProvider Svm { get; internal set; }

        public Model.IKscConfigDataProvider Ksc { get; private set; }

        public Model.IDbConfigDataProvider Db { get; private set; }

        public Model.IMultitenancyConfigDataProvider Multitenancy { get; private set; }

        public Model.ITasksConfigDataProvider Tasks { get; private set; }

        public Model.Hypervisor.IHypervisorSpecificSettings HypervisorSpecificSettings { get; private set; }

        public Model.ISecurityConfigDataProvider Security { get; private set; }

        public Model.IDeploymentConfigDataProvider Deployment { get; private set; }

        public Model.IProxyConfigDataProvider Proxy { get; private set; }

        public Model.IAuthConfigDataProvider Auth { get; private set; }

        public Model.ILoggingSettingsProvider Logging { get; private set; }

        public ConfigDataProvider(IConfigReader configReader, IComponentLogger parentLogger)
            : base(configReader, parentLogger.CreateChildLogger(typeof(ConfigDataProvider)))
        {
            // All reads must finish before the missing-key check, because each required path read
            // only records its missing key. The subscription comes last, so a constructor that
            // throws leaves no reload callback registered. A malformed path throws earlier,
            // straight out of this call.
            ReadAllParamsFromConfig();
            ThrowIfNotAllNecessaryKeysAreSet();
            _onChangeHandler = SubscribeOnConfigChanges();
        }

        public override string ToString()
        {
            // A serialization failure is logged and turned into an empty string instead of an
            // exception.
            try
            {
                return this.ToJsonString();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "ToString failed");
            }
            return string.Empty;
        }

        public void Dispose()
        {
            // Stops the reload subscription; the snapshot properties stay readable afterwards.
            _onChangeHandler?.Dispose();
        }

        /// <summary>
        /// Each group reads its keys with a default for absent, blank or unparsable values, and the
        /// unit in the key name decides the TimeSpan conversion. For example, an absent
        /// Behaviours:HypervisorsUpdatePollIntervalSeconds gives 300 seconds. Path keys are
        /// required: a missing one is recorded for the later check and leaves the property null,
        /// while a malformed one throws here.
        /// </summary>
        private void ReadAllParamsFromConfig()
        {
            // String settings read with isNecessary false take the reader's value unchanged, so
            // the null passed as a default is never used for them.
            Server = new Model.ServerConfigDataProvider
            {
                Address = ReadParamFromConfig("Server:Address", null, isNecessary: false),
                DebugCertificateThumbprint = ReadParamFromConfig("Server:DebugCertificateThumbprint", null, isNecessary: false),
                Diagnostic = new Model.DiagnosticSettings
                {
                    ArtifactsPath = ReadParamFromConfig("Server:Diagnostic:ArtifactsPath", "diagnostic", isNecessary: false)
                },
                AvailableServerSecurityProtocols = ReadEnumParamFromConfig("Server:AvailableServerSecurityProtocols", DefaultServerSslProtocols),
                AvailableClientSecurityProtocols = ReadEnumParamFromConfig("Server:AvailableClientSecurityProtocols", DefaultClientSslProtocols),
                AvailableHttpProtocols = ReadEnumParamFromConfig("Server:AvailableHttpProtocols", DefaultHttpProtocols),
                AvailableServerCipherSuites = ReadCipherSuites("Server:AvailableServerCipherSuites").ToArray(),
                AvailableClientCipherSuites = ReadCipherSuites("Server:AvailableClientCipherSuites").ToArray(),
                KeepAliveTimeout = TimeSpan.FromSeconds(ReadParamFromConfig("Server:KeepAliveTimeoutSeconds", 600u))
            };

            Behaviours = new Model.BehavioursConfigDataProvider
            {
                HypervisorsUpdatePollInterval = TimeSpan.FromSeconds(ReadParamFromConfig("Behaviours:HypervisorsUpdatePollIntervalSeconds", 300u)),
                HypervisorsWithUpdatesSupportedPollInterval = TimeSpan.FromSeconds(ReadParamFromConfig("Behaviours:HypervisorsWithUpdatesSupportedPollIntervalSeconds", 30u)),
                InfrastructuresReconnectInterval = TimeSpan.FromSeconds(ReadParamFromConfig("Behaviours:InfrastructuresReconnectIntervalSeconds", 30u)),
                InventoryUpdatesCacheMaxValue = ReadParamFromConfig("Behaviours:InventoryUpdatesCacheMaxValue", 1000u),
                UnknownInfrastructureBehavior = ReadEnumParamFromConfig("Behaviours:UnknownInfrastructureBehavior", UnknownInfrastructureBehavior.ReturnEmptyList),
            };

            Svm = new Model.SvmConfigDataProvider
            {
                AreaFiltrationLevel = ReadAreaLevel(),
                ExpirationInterval = TimeSpan.FromSeconds(ReadParamFromConfig("Svm:ExpirationIntervalSeconds", 610u)),
                MaxSvmCountToReturn = ReadParamFromConfig("Svm:MaxSvmCountToReturn", 15u),
                RAMSize = ReadParamFromConfig("Svm:RAMSize", 2147483648u),
                SupportedSvmVersions = ReadSupportedSvmVersions(new[] { new Version("5.2"), new Version("6.2") }),
                DisableDeployRollback = ReadParamFromConfig("Svm:DisableDeployRollback", false),
            };

            Db = new Model.DbConfigDataProvider
            {
                Cache = new Model.DbCacheConfigDataProvider
                {
                    EvictInterval = TimeSpan.FromSeconds(ReadParamFromConfig("Db:Cache:EvictIntervalSeconds", 400u)),
                    ItemsValidityInterval = TimeSpan.FromSeconds(ReadParamFromConfig("Db:Cache:ItemsValidityIntervalSeconds", 17u))
                },
                DatabaseRefreshInterval = TimeSpan.FromSeconds(ReadParamFromConfig("Db:DatabaseRefreshIntervalSeconds", 23u)),
                MainDatabasePath = ReadAndValidatePathFromConfig("Db:MainDatabasePath", ignoreInvalidCharacters: false),
                ProtectionPeriodsDatabasePath = ReadAndValidatePathFromConfig("Db:ProtectionPeriodsDatabasePath", ignoreInvalidCharacters: false)
            };

            Multitenancy = new Model.MultitenancyConfigDataProvider
            {
                ProtectionReportsFilesAgeCheckInterval = TimeSpan.FromHours(ReadParamFromConfig("Multitenancy:ProtectionReportsFilesAgeCheckIntervalHours", 6u)),
                EnableProtectionReports = ReadParamFromConfig("Multitenancy:EnableProtectionReports", false),
                ProtectionPeriodsRecordsAgeCheckInterval = TimeSpan.FromHours(ReadParamFromConfig("Multitenancy:ProtectionPeriodsRecordsAgeCheckIntervalHours", 6u)),
                ProtectionPeriodsRecordsLifetime = TimeSpan.FromDays(ReadParamFromConfig("Multitenancy:ProtectionPeriodsRecordsLifetimeDays", 450u)),
                ProtectionReportsLifetime = TimeSpan.FromHours(ReadParamFromConfig("Multitenancy:ProtectionReportsLifetimeHours", 24u)),
                ProtectionPeriodsReportsFolderPath = ReadAndValidatePathFromConfig("Multitenancy:ProtectionPeriodsReportsFolderPath", ignoreInvalidCharacters: false)
            };

            Tasks = new Model.TasksConfigDataProvider
            {
                DefaultTaskLifetime = TimeSpan.FromMinutes(ReadParamFromConfig("Tasks:DefaultTaskLifetimeMinutes", (uint)TimeSpan.FromHours(1).TotalMinutes)),
                MaxQueuedTasksNumber = ReadParamFromConfig("Tasks:MaxQueuedTasksNumber", 1000u),
                MaxRunningTasksNumber = ReadParamFromConfig("Tasks:MaxRunningTasksNumber", 15u),
                TaskStorageAgeCheckInterval = TimeSpan.FromMinutes(ReadParamFromConfig("Tasks:TaskStorageAgeCheckIntervalMinutes", (uint)TimeSpan.FromMinutes(60).TotalMinutes))
            };

            HypervisorSpecificSettings = new Model.Hypervisor.HypervisorSpecificSettings
            {
                OpenstackSettings = new Model.Hypervisor.OpenstackConfigDataProvider
                {
                    DatacenterMapping = OpenStackEntity.Tenant,
                    ClusterMapping = OpenStackEntity.Conductor,
                    HostMapping = OpenStackEntity.Node,
                    StandardAlgorithmSvmLocality = ReadEnumParamFromConfig("HypervisorSpecificSettings:Openstack:StandardAlgorithmSvmLocality", OpenStackEntity.Node),
                    MaxSvmCountToReturn = ReadParamFromConfig("HypervisorSpecificSettings:Openstack:MaxSvmCountToReturn", 0u),
                    KeystoneApiVersion = ReadParamFromConfig("HypervisorSpecificSettings:Openstack:KeystoneApiVersion", "v3"),
                    EndpointInterfaceType = ReadEnumParamFromConfig("HypervisorSpecificSettings:Openstack:EndpointInterfaceType", EndpointInterfaceType.Public),
                    ConnectionStatusPeriod = TimeSpan.FromSeconds(ReadParamFromConfig("HypervisorSpecificSettings:Openstack:ConnectionStatusPeriodSeconds", 30u)),
                    CreateVolumeTimeout = TimeSpan.FromMinutes(ReadParamFromConfig("HypervisorSpecificSettings:Openstack:CreateVolumeTimeoutMinutes", 15u))
                }
            };

            Security = new Model.SecurityConfigDataProvider
            {
                SecurityFlags = ReadParamFromConfig("Security:SecurityFlags", null, isNecessary: false)
            };

            Deployment = new Model.DeploymentConfigDataProvider
            {
                SvmDisableMemoryChecks = ReadParamFromConfig("Deployment:SvmDisableMemoryChecks", true),
                SvmImagesFolderPath = ReadAndValidatePathFromConfig("Deployment:SvmImagesFolderPath", ignoreInvalidCharacters: false)
            };

            Ksc = new Model.KscConfigDataProvider
            {
                PingInterval = TimeSpan.FromSeconds(ReadParamFromConfig("Ksc:PingIntervalSeconds", 10u)),
                ReconnectInterval = TimeSpan.FromSeconds(ReadParamFromConfig("Ksc:ReconnectIntervalSeconds", 10u)),
                VirtualServersUpdateInterval = TimeSpan.FromSeconds(ReadParamFromConfig("Ksc:VirtualServersUpdateIntervalSeconds", 120u))
            };

            Proxy = new Model.ProxyConfigDataProvider
            {
                UseDefaultWebProxySettings = ReadParamFromConfig("DefaultProxy:UseDefaultWebProxySettings", true),
                BypassList = ConfigReader.ReadArray<string>("DefaultProxy:BypassList"),
                BypassOnLocal = ReadParamFromConfig("DefaultProxy:BypassOnLocal", false),
                ProxyAddress = ReadAndValidateUriFromConfig("DefaultProxy:ProxyAddress")
            };

            Auth = new Model.AuthConfigDataProvider
            {
                Jwt = new Model.JwtSettings()
                {
                    AccessTokenLifeTime = TimeSpan.FromMinutes(ReadParamFromConfig("Auth:Jwt:AccessTokenLifetimeInMinutes", 30u)),
                    RefreshTokenLifeTime = TimeSpan.FromMinutes(ReadParamFromConfig("Auth:Jwt:RefreshTokenLifetimeInMinutes", 360u))
                }
            };

            Logging = new Model.LoggingSettingsProvider
            {
                ServiceLogPath = ReadAndValidatePathFromConfig("Logging:NLog:targets:ServiceLog:fileName", ignoreInvalidCharacters: true),
                SvmManagementLogPath = ReadAndValidatePathFromConfig("Logging:NLog:targets:SvmManagementLog:fileName", ignoreInvalidCharacters: true)
            };
        }

        /// <summary>
        /// The callback runs on each configuration reload until the returned handle is disposed.
        /// Only this one setting is refreshed; all other properties keep their startup values.
        /// </summary>
        private IDisposable SubscribeOnConfigChanges()
        {
            return ConfigReader.SubscribeOnChanges(() =>
            {
                Svm.DisableDeployRollback = ReadParamFromConfig("Svm:DisableDeployRollback", false);
            });
        }

        private AreaLevel ReadAreaLevel()
        {
            // Enum.TryParse here is case-sensitive and also accepts numeric strings. An absent key
            // reads as an empty string, which fails to parse and selects Default.
            if (!Enum.TryParse(ConfigReader.Read("Svm:VmAreaLevel"), out AreaLevel areaLevel))
            {
                areaLevel = AreaLevel.Default;
            }
            return areaLevel;
        }

        private IEnumerable<Version> ReadSupportedSvmVersions(IEnumerable<Version> defaultValue)
        {
            var rawStringValue = ConfigReader.Read("Svm:SupportedSvmVersions");
            if (string.IsNullOrWhiteSpace(rawStringValue))
            {
                return defaultValue;
            }

            // Entries are split on ';' and unparsable ones are dropped silently. For example,
            // "5.2;abc;6.2.1" gives 5.2 and 6.2.1; if none survive, the default list is returned.
            var parsedVersions = rawStringValue.Split(';')
                .Where(x => Version.TryParse(x, out _))
                .Select(version => new Version(version))
                .ToArray();

            if (!parsedVersions.Any())
            {
                return defaultValue;
            }

            return parsedVersions;
        }

        /// <summary>
        /// Each configured name is parsed into a TlsCipherSuite, keeping config order and
        /// duplicates. Bad names are logged as errors and skipped, and a null or empty array yields
        /// an empty list.
        /// </summary>
        private IEnumerable<TlsCipherSuite> ReadCipherSuites(string keyName)
        {
            var availableTlsCipherSuites = new List<TlsCipherSuite>();
            var configValues = ConfigReader.ReadArray<string>(keyName);
            if (configValues != null && configValues.Any())
            {
                foreach (var suite in configValues)
                {
                    if (Enum.TryParse(suite, out TlsCipherSuite parsedSuite))
                    {
                        availableTlsCipherSuites.Add(parsedSuite);
                    }
                    else
                    {
                        Logger.Error($"Cipher suite {suite} is not valid");
                    }
                }
            }
            return availableTlsCipherSuites;
        }
    }
}
