/*
 * Deploys an SVM into an OpenStack project. InvokeAsyncCore resolves the infrastructure and the
 * SVM image, then checks the target project, the SVM name, the flavor and the optional volume
 * type, availability zone and server group against the project's inventory. It builds a
 * SettingsManager that holds every deployment setting. A deployment token from the project, the
 * settings and the logger are stored as rollback info before the base class's RunDeploySvmSteps
 * performs the deployment. Image, infrastructure and diagnostics exceptions become
 * TaskFailedException codes.
 */
using Configuration;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.ImageValidation;
using Daldario.Viis.Hypervisors.OpenStack;
using Daldario.Viis.Hypervisors.OpenStack.Deployment;
using Daldario.Viis.Hypervisors.OpenStack.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.SettingsManagement.Extensions;
using Daldario.Viis.Hypervisors.VmWare;
using Daldario.Viis.Hypervisors.VmWare.Settings;
using Daldario.Viis.Infrastructures.Dto.TaskResults;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Virtualization3.Core.InventoryAdapters.OpenStack;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Exceptions;
using Daldario.Virtualization3.Interfaces.Models;
using Daldario.Virtualization3.Interfaces.Models.Image;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;
using Daldario.Virtualization3.Interfaces.Models.Settings;
using Daldario.Virtualization3.Interfaces.Models.Settings.OpenStack;
using OpenstackClient.Model;
using System.Globalization;
using System.Net;
using System.Xml.Serialization;
using NetworkAddressingType = Daldario.Virtualization3.Interfaces.Models.NetworkAddressingType;

namespace Daldario.Virtualization3.Core.Tasks.Deploy.OpenStack
{
    [SvmManagementLogTarget]
    public class OpenStackDeploySvmBlueprint : DeploySvmBlueprintBase<
        OpenStackDeploySvmBlueprint.OpenStackDeploySvmBlueprintParameters,
        DeploySvmTaskResult,
        OpenStackDeploySvmBlueprint.OpenStackDeploySvmBlueprintRollbackInfo>
    {
        /// <summary>
        /// The image manager, task manager and config provider go straight to the base class;
        /// _configDataProvider is read below for the RAM size and the memory-check flag.
        /// </summary>
        public OpenStackDeploySvmBlueprint(ISvmImageManager svmImageManager, ITaskManager taskManager, IConfigDataProvider configDataProvider)
            : base(svmImageManager, taskManager, configDataProvider)
        {
        }


        protected override async Task<DeploySvmTaskResult> InvokeAsyncCore(TaskExecutionToken<OpenStackDeploySvmBlueprintParameters, OpenStackDeploySvmBlueprintRollbackInfo> executionToken)
        {
            try
            {
                IComponentLogger logger = executionToken.Parameter.Logger.CreateChildLogger(GetType(), executionToken.TaskInfo.Id);

                var rollbackInfo = new OpenStackDeploySvmBlueprintRollbackInfo();

                SvmConfig svmConfig = executionToken.Parameter.SvmConfig;

                var deploymentSettings = (OpenStackDeploymentSettings)svmConfig.DeploymentInfo.Settings;
                IInfrastructure infrastructure = await executionToken.Parameter.InfrastructurePool.GetInfrastructureAsync(svmConfig.DeploymentInfo.DeploymentTarget.InfrastructureId);

                // Outputs the image file path, the vendor info and the manifest. The manifest's
                // SvmVersion drives the flavor check, and its ImageSize feeds the product info and
                // the upload settings.
                GetSvmImageInfo(executionToken.Parameter, infrastructure, out var svmImageFileInfo, out var svmImageVendorInfo, out SvmImageManifestInfo manifestInfo);
                string svmImagePath = svmImageFileInfo.SvmImageFilePath;

                if (!infrastructure.TryGetInventoryObject(svmConfig.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id, out var projectObject)
                    || projectObject is not ProjectAdapter deploymentTarget)
                {
                    throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_ProjectNotFound)
                    {
                        Data = { [ErrorResponse.ErrorParameterName.ProjectId] = svmConfig.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id }
                    };
                }

                var svmName = svmConfig.SvmSettings.Name;
                // Contains uses the default string comparison here, which is case-sensitive, so
                // "svm1" and "SVM1" count as different machines.
                if (deploymentTarget.Project.Machines.Select(x => x.Name).ToArray().Contains(svmName))
                {
                    throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_VirtualMachineWithSuchNameAlreadyExists);
                }

                // Flavor ids match case-insensitively. An unknown id fails the task with the
                // requested id in the error data.
                FlavorDetails? flavor = deploymentTarget.Flavors.Value.FirstOrDefault(x => string.Equals(x.Id, deploymentSettings.FlavorId, StringComparison.OrdinalIgnoreCase));
                if (flavor == null)
                {
                    throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_FlavorNotFound)
                    {
                        Data = { [ErrorResponse.ErrorParameterName.FlavorId] = deploymentSettings.FlavorId }
                    };
                }

                // Only major and minor versions must match, so a flavor listing 5.2 accepts an
                // image at 5.2.1 but not one at 5.3. A flavor with an empty version list accepts
                // no image.
                if (!flavor.SuitableForSvmVersions.Any(allowed =>
                        allowed.Major == manifestInfo.SvmVersion.Major
                        && allowed.Minor == manifestInfo.SvmVersion.Minor))
                {
                    throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_NotSuitableFlavor);
                }

                // Volume type, availability zone and server group are each optional. A null, empty
                // or whitespace setting leaves the value null, while a value that is set but
                // unknown fails the task. Availability zones match by name, the other two by id,
                // all case-insensitively.
                VolumeTypeDetails? volumeType = null;
                if (!String.IsNullOrWhiteSpace(deploymentSettings.VolumeTypeId))
                {
                    volumeType = deploymentTarget.VolumeTypes.Value.FirstOrDefault(x => string.Equals(x.Id, deploymentSettings.VolumeTypeId, StringComparison.OrdinalIgnoreCase));
                    if (volumeType == null)
                    {
                        throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_VolumeTypeNotFound)
                        {
                            Data = { [ErrorResponse.ErrorParameterName.VolumeTypeId] = deploymentSettings.VolumeTypeId }
                        };
                    }
                }

                AvailabilityZoneDetails? availabilityZone = null;
                if (!String.IsNullOrWhiteSpace(deploymentSettings.AvailabilityZoneName))
                {
                    availabilityZone = deploymentTarget.AvailabilityZones.Value.FirstOrDefault(x => string.Equals(x.ZoneName, deploymentSettings.AvailabilityZoneName, StringComparison.OrdinalIgnoreCase));
                    if (availabilityZone == null)
                    {
                        throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_AvailabilityZoneNotFound)
                        {
                            Data = { [ErrorResponse.ErrorParameterName.AvailabilityZoneName] = deploymentSettings.AvailabilityZoneName }
                        };
                    }
                }

                ServerGroupDetails? serverGroup = null;
                if (!String.IsNullOrWhiteSpace(deploymentSettings.ServerGroupId))
                {
                    serverGroup = deploymentTarget.ServerGroups.Value.FirstOrDefault(x => string.Equals(x.Id, deploymentSettings.ServerGroupId, StringComparison.OrdinalIgnoreCase));
                    if (serverGroup == null)
                    {
                        throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_ServerGroupNotFound)
                        {
                            Data = { [ErrorResponse.ErrorParameterName.ServerGroupId] = deploymentSettings.ServerGroupId }
                        };
                    }
                }

                // Bundles the resolved OpenStack choices, passing null for any option that was not
                // requested.
                var openStackSvmSettings = new OpenStackSvmSettings(
                    flavor,
                    volumeType,
                    availabilityZone,
                    serverGroup);

                KLConfigAccountSettings svmSettingsKLConfigAccount = svmConfig.SvmSettings.SvmAccountsSettings.KLConfigAccount;
                RootAccountSettings svmSettingsRootAccount = svmConfig.SvmSettings.SvmAccountsSettings.RootAccount;

                // Each RegisterSettings call adds one settings object, and later code reads them
                // back by type through GetSettings. The objects that SvmConfigurationSettings
                // pulls from the manager must therefore be registered before it.
                SettingsManager settingsManager = new SettingsManager();
                settingsManager.RegisterSettings(SvmConnectionSettings.CreateDefaultForConfigurationAccount(""));
                settingsManager.RegisterSettings(openStackSvmSettings);
                settingsManager.RegisterSettings(SvmConnectionSettings.CreateDefaultForConfigurationAccount(""));
                settingsManager.RegisterSettings(new SvmNameSettings(svmName));
                // RAM size comes from configuration rather than from the request, and networks and
                // disk are passed as null.
                settingsManager.RegisterSettings(new SvmGeneralSettings(
                    svmName, new ProductInfo(manifestInfo.SvmVersion, svmImageVendorInfo.ProductName, svmImageVendorInfo.Description, manifestInfo.ImageSize),
                    virtualNetwors: null, virtualDisk: null,
                    ramSize: _configDataProvider.Svm.RAMSize));
                // Produces one adapter entry per port across all requested networks; for example,
                // two networks with two ports and one port give three entries. Each network id
                // must exist in the project, otherwise DEPLOY_NetworkNotFound is thrown with that
                // id. Static ports take only their first IP address together with the mask and
                // gateway, and a VLAN id adds VlanSettings.
                settingsManager.RegisterSettings(new NetworkListSettings(
                    deploymentSettings.NetworkSettings.SelectMany(
                        network => network.Ports.Select(port =>
                            new NetworkAdapterSettings(
                                deploymentTarget.Networks.Value.FirstOrDefault(x => string.Equals(network.NetworkId, x.Id, StringComparison.OrdinalIgnoreCase))
                                ?? throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_NetworkNotFound)
                                {
                                    Data = { [ErrorResponse.ErrorParameterName.NetworkId] = network.NetworkId }
                                },
                                port.IsPrimary,
                                ToNetworkAddressingType(port.NetworkAddressingType),
                                port.NetworkAddressingType == NetworkAddressingType.Static ? new StaticIpAddressSettings(port.IpAddresses.First(), port.Mask, port.Gateway) : null,
                                port.VlanId.HasValue ? new VlanSettings(port.VlanId.Value) : null))),
                    false));
                // Builds the OpenStack port list in the same network and port order as the adapter
                // list. Static ports pin all of their IP addresses as fixed IPs, and other ports
                // leave FixedIps null.
                settingsManager.RegisterSettings(new OpenStackPortsSettings(
                    deploymentSettings.NetworkSettings.SelectMany(
                        network => network.Ports.Select(port =>
                            new Port()
                            {
                                NetworkId = network.NetworkId,
                                FixedIps = port.NetworkAddressingType == NetworkAddressingType.Static ? port.IpAddresses.Select(x => new IpInfo() { Ip = x }).ToArray() : null,
                                PortSecurityEnabled = port.PortSecurityEnabled,
                                SecurityGroupIds = port.SecurityGroupIds,
                            }))));
                // The upload uses the image file path and the manifest's size, and the supplied
                // delegate always returns null.
                settingsManager.RegisterSettings(new ImageUploadingSettings(
                    svmImagePath,
                    manifestInfo.ImageSize,
                    () => null));
                // Disks are provisioned thin, and memory checks follow the configured disable
                // flag.
                settingsManager.RegisterSettings(new DiskProvisioningSettings(DiskProvisioningPolicy.Thin));
                settingsManager.RegisterSettings(new MemoryChecksSettings(_configDataProvider.Deployment.SvmDisableMemoryChecks));
                settingsManager.RegisterSettings(new KlConfigPasswordSettings(svmSettingsKLConfigAccount.Password));

                settingsManager.RegisterSettings(SecurityCenterConnectionSettings.Create(
                        svmConfig.SvmSettings.KscSettings.Address,
                        svmConfig.SvmSettings.KscSettings.Port,
                        svmConfig.SvmSettings.KscSettings.SslPort));

                // DNS is optional. When it is present, the main address must parse, and a blank
                // alternative gives an empty alternative list. IPAddress.Parse throws
                // FormatException on bad text, and none of the catch clauses below handle that.
                if (svmConfig.SvmSettings.DnsSettings != null)
                {
                    settingsManager.RegisterSettings(new DnsServerSettings(
                        IPAddress.Parse(svmConfig.SvmSettings.DnsSettings.Main),
                        String.IsNullOrWhiteSpace(svmConfig.SvmSettings.DnsSettings.Alternative)
                            ? Array.Empty<IPAddress>()
                            : new[] { IPAddress.Parse(svmConfig.SvmSettings.DnsSettings.Alternative) }
                    ));
                }

                // Reuses the connection, name, network and DNS objects already registered in the
                // manager. DNS is read with GetSettingsOrDefault because it was registered only
                // conditionally. SSH access is granted only when AllowSshAccess is exactly true,
                // so null counts as false. The language must be a culture name that GetCultureInfo
                // accepts, such as "en-US".
                settingsManager.RegisterSettings(new SvmConfigurationSettings(
                    logger,
                    settingsManager.GetSettings<SecurityCenterConnectionSettings>(),
                    new ConnectorLanguageSettings(CultureInfo.GetCultureInfo(svmConfig.SvmSettings.KscSettings.Language)),
                    new SvmAccountSettings(
                        new KlConfigPasswordSettings(svmSettingsKLConfigAccount.Password),
                        new RootAccountAccessSettings(svmSettingsRootAccount.AllowSshAccess == true),
                        new RootAccountPasswordSettings(svmSettingsRootAccount.Password)),
                    settingsManager.GetSettings<SvmNameSettings>(),
                    settingsManager.GetSettings<NetworkListSettings>(),
                    settingsManager.GetSettingsOrDefault<DnsServerSettings>()));

                settingsManager.LogAllSettings(svmName, logger);

                IDeploymentToken token = deploymentTarget.CreateDeploymentToken(executionToken.Parameter.ImageUploadManager);

                // The rollback info is set before deploying, so it exists even if
                // RunDeploySvmSteps throws partway through.
                rollbackInfo.SettingsProvider = settingsManager;
                rollbackInfo.DeploymentToken = token;
                rollbackInfo.Logger = logger;

                executionToken.SetRollbackInfo(rollbackInfo);

                // svmId may be null and is returned unchanged in the result.
                string? svmId = await RunDeploySvmSteps(executionToken, token, settingsManager, logger);

                return new DeploySvmTaskResult() { SvmId = svmId };
            }
            catch (SvmImageNotFoundException ex)
            {
                // Each catch maps one exception type to a task error code and keeps the original
                // as the inner exception; any other exception propagates as it is.
                throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_SvmImageNotFound, ex);
            }
            catch (InfrastructureNotFoundException ex)
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_InfrastructureNotFound, ex);
            }
            catch (DiagnosticsException ex)
            {
                throw new TaskFailedException(ProblemCodeConverter.ToErrorCode(ex.Problem), ex);
            }
        }

        public class OpenStackDeploySvmBlueprintParameters : DeployBlueprintParametersBase
        {
            /// <summary>
            /// Passed to CreateDeploymentToken; the property is nullable and is not checked here.
            /// </summary>
            public OpenStackImageUploadManager? ImageUploadManager { get; set; }
        }

        /// <summary>
        /// Gives the XML type name used when this rollback info is serialized; the class adds no
        /// members to its base.
        /// </summary>
        [XmlType(TypeName = "deploySvmRollbackInfo")]
        public class OpenStackDeploySvmBlueprintRollbackInfo : DeploySvmBlueprintRollbackInfoBase
        {
        }

    }
}
