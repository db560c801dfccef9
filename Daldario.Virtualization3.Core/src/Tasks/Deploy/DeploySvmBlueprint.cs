/*
 * Deploys an SVM onto a host. It first resolves the infrastructure, the image files and the target
 * host, and checks that the VM name is free, that the chosen storage exists with room for the
 * image, and that every requested network exists on the host. It then fills a SettingsManager with
 * naming, image upload, disk, network, account, KSC, DNS and configuration settings, and logs
 * them. It stores the settings, deployment token and logger as rollback info before
 * RunDeploySvmSteps performs the deployment. Image, infrastructure and diagnostics exceptions
 * become TaskFailedException with deployment error codes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Configuration;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.ImageValidation;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.SettingsManagement.Extensions;
using Daldario.Viis.Hypervisors.Virtuozzo;
using Daldario.Viis.Hypervisors.VmWare;
using Daldario.Viis.Hypervisors.VmWare.Settings;
using Daldario.Viis.Infrastructures.Dto.TaskResults;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Virtualization3.Core.InventoryAdapters;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Exceptions;
using Daldario.Virtualization3.Interfaces.Models.Settings;
using ErrorCode = ErrorResponse.ErrorCode;
using IDeploymentToken = Daldario.Viis.Hypervisors.Core.IDeploymentToken;
using IVirtualNetwork = Daldario.Viis.Hypervisors.Core.IVirtualNetwork;
using NetworkAddressingType = Daldario.Viis.Hypervisors.Deployment.Settings.NetworkAddressingType;

namespace Daldario.Virtualization3.Core.Tasks.Deploy
{
    [SvmManagementLogTarget]
    public class DeploySvmBlueprint :
        DeploySvmBlueprintBase<DeploySvmBlueprint.DeploySvmBlueprintParameters, DeploySvmTaskResult, DeploySvmBlueprint.DeploySvmBlueprintRollbackInfo>
    {
        /// <summary>
        /// Forwards every dependency unchanged; the _configDataProvider used below for RAM size and
        /// the memory-check flag is not declared in this class.
        /// </summary>
        public DeploySvmBlueprint(ISvmImageManager svmImageManager, ITaskManager taskManager,
            IConfigDataProvider configDataProvider) :
            base(svmImageManager, taskManager, configDataProvider)
        {
        }

        /// <summary>
        /// Every validation throw happens before SetRollbackInfo, so a failed check leaves no
        /// rollback info registered. Rollback info is set just before RunDeploySvmSteps, so it is
        /// in place once the deployment steps begin.
        /// </summary>
        protected override async Task<DeploySvmTaskResult> InvokeAsyncCore(
            TaskExecutionToken<DeploySvmBlueprintParameters, DeploySvmBlueprintRollbackInfo> executionToken)
        {
            // The child logger is keyed by the task id, so log lines from concurrent deployments
            // can be told apart.
            var logger = executionToken.Parameter.Logger.CreateChildLogger(GetType(), executionToken.TaskInfo.Id);

            try
            {
                var rollbackInfo = new DeploySvmBlueprintRollbackInfo();

                var svmConfig = executionToken.Parameter.SvmConfig;
                // A hard cast: settings of any other type throw InvalidCastException, which none
                // of the catch clauses below handle.
                var deploymentSettings = (CommonDeploymentSettings)svmConfig.DeploymentInfo.Settings;

                var infrastructure =
                    await executionToken.Parameter.InfrastructurePool.GetInfrastructureAsync(
                        svmConfig.DeploymentInfo.DeploymentTarget.InfrastructureId);

                // Chooses the image files for this infrastructure; an SvmImageNotFoundException
                // from here is mapped to DEPLOY_SvmImageNotFound by the first catch.
                GetSvmImageInfo(executionToken.Parameter, infrastructure, out var svmImageFileInfo,
                    out var svmImageVendorInfo, out var svmImageManifestInfo);
                var svmImageFilePath = svmImageFileInfo.SvmImageFilePath;

                // An unknown location id and an inventory object that is not a HostAdapter both
                // end in DEPLOY_HostNotFound, with the id placed in the exception Data.
                if (!infrastructure.TryGetInventoryObject(
                        svmConfig.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id,
                        out var inventoryObject) ||
                    inventoryObject is not HostAdapter deploymentTarget)
                {
                    throw new TaskFailedException(ErrorCode.DEPLOY_HostNotFound)
                    {
                        Data = { ["hostId"] = svmConfig.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id }
                    };
                }

                var svmName = svmConfig.SvmSettings.Name;

                // Contains on a string array uses ordinal, case-sensitive equality. Because name
                // lookup failures yield an empty array, such a failure lets this check pass.
                if (GetHostVirtualMachineNames(deploymentTarget, logger).Contains(svmName))
                {
                    throw new TaskFailedException(ErrorCode.DEPLOY_VirtualMachineWithSuchNameAlreadyExists);
                }

                // Storage ids are matched ignoring case, so "DS1" selects a disk whose id is
                // "ds1".
                var destinationDisk = deploymentTarget.Disks.Value.FirstOrDefault(disk =>
                    string.Equals(deploymentSettings.StorageId, disk.Id, StringComparison.OrdinalIgnoreCase));

                if (destinationDisk == null)
                {
                    throw new TaskFailedException(ErrorCode.DEPLOY_StorageNotFound)
                    {
                        Data = { ["storageId"] = deploymentSettings.StorageId }
                    };
                }

                // Free space equal to the image size is accepted; for example, 10 GB free for a 10
                // GB image passes, while 9 GB free fails.
                if (destinationDisk.FreeSpace < svmImageManifestInfo.ImageSize)
                {
                    throw new TaskFailedException(ErrorCode.DEPLOY_NotEnoughSpaceForSvmImageUploading);
                }

                // This keeps the order of NetworkSettings. An entry listed twice is added twice,
                // and the first unknown id stops the loop with DEPLOY_NetworkNotFound.
                var hostNetworks = new List<IVirtualNetwork>();

                foreach (var network in deploymentSettings.NetworkSettings)
                {
                    var hostNetwork = deploymentTarget.Networks.Value.FirstOrDefault(x =>
                        string.Equals(x.Id, network.NetworkId, StringComparison.OrdinalIgnoreCase));

                    if (hostNetwork == null)
                    {
                        throw new TaskFailedException(ErrorCode.DEPLOY_NetworkNotFound)
                        {
                            Data = { ["networkId"] = network.NetworkId }
                        };
                    }

                    hostNetworks.Add(hostNetwork);
                }

                var klConfigAccount = svmConfig.SvmSettings.SvmAccountsSettings.KLConfigAccount;
                var rootAccount = svmConfig.SvmSettings.SvmAccountsSettings.RootAccount;

                var settingsManager = new SettingsManager();

                settingsManager.RegisterSettings(SvmConnectionSettings.CreateDefaultForConfigurationAccount(""));
                settingsManager.RegisterSettings(new SvmNameSettings(svmName));
                // Combines the manifest version and size, the vendor name and description, the
                // validated networks, the chosen disk, and the RAM size from configuration cast to
                // long.
                settingsManager.RegisterSettings(new SvmGeneralSettings(svmName,
                    new ProductInfo(svmImageManifestInfo.SvmVersion, svmImageVendorInfo.ProductName,
                        svmImageVendorInfo.Description, svmImageManifestInfo.ImageSize), hostNetworks, destinationDisk,
                    (long)_configDataProvider.Svm.RAMSize));
                // The loop above has already checked each network id, so FirstOrDefault here
                // always finds a network. Only static entries get IP, mask and gateway settings;
                // others get null. The final flag is true only for a NutanixPrism infrastructure
                // with at least one static network.
                settingsManager.RegisterSettings(new NetworkListSettings(deploymentSettings.NetworkSettings.Select(x =>
                    new NetworkAdapterSettings(
                        deploymentTarget.Networks.Value.FirstOrDefault(network =>
                            string.Equals(x.NetworkId, network.Id, StringComparison.OrdinalIgnoreCase)), x.IsPrimary,
                        ToNetworkAddressingType(x.NetworkAddressingType),
                        x.NetworkAddressingType == Interfaces.Models.NetworkAddressingType.Static
                            ? new StaticIpAddressSettings(x.IpAddress, x.Mask, x.Gateway)
                            : null,
                        null,
                        null)),
                    infrastructure.InfrastructureInfo.Type == InfrastructureType.NutanixPrism &&
                    deploymentSettings.NetworkSettings.Any(x =>
                        x.NetworkAddressingType == Interfaces.Models.NetworkAddressingType.Static)));
                // The disk is passed as a lambda returning the disk found above, not as the disk
                // object itself.
                settingsManager.RegisterSettings(new ImageUploadingSettings(svmImageFilePath, svmImageManifestInfo.ImageSize,
                    () => destinationDisk));
                // Disks are always provisioned thick here.
                settingsManager.RegisterSettings(new DiskProvisioningSettings(DiskProvisioningPolicy.Thick));
                // Whether memory checks are disabled comes from deployment configuration, not from
                // the request.
                settingsManager.RegisterSettings(
                    new MemoryChecksSettings(_configDataProvider.Deployment.SvmDisableMemoryChecks));
                settingsManager.RegisterSettings(new KlConfigPasswordSettings(klConfigAccount.Password));
                settingsManager.RegisterSettings(SecurityCenterConnectionSettings.Create(
                    svmConfig.SvmSettings.KscSettings.Address,
                    svmConfig.SvmSettings.KscSettings.Port,
                    svmConfig.SvmSettings.KscSettings.SslPort));
                // DNS is optional. IPAddress.Parse throws FormatException on a malformed main
                // address, and a blank alternative gives an empty list instead of being parsed.
                if (svmConfig.SvmSettings.DnsSettings != null)
                {
                    settingsManager.RegisterSettings(new DnsServerSettings(
                        IPAddress.Parse(svmConfig.SvmSettings.DnsSettings.Main),
                        string.IsNullOrWhiteSpace(svmConfig.SvmSettings.DnsSettings.Alternative)
                            ? Array.Empty<IPAddress>()
                            : new[] { IPAddress.Parse(svmConfig.SvmSettings.DnsSettings.Alternative) }));
                }

                // This reads back the KSC, name and network settings registered above, so it must
                // stay after their registrations. DNS uses GetSettingsOrDefault because it may be
                // absent. SSH access is granted only when AllowSshAccess is exactly true, so null
                // counts as false. An unknown language name makes GetCultureInfo throw
                // CultureNotFoundException.
                settingsManager.RegisterSettings(new SvmConfigurationSettings(
                    logger,
                    settingsManager.GetSettings<SecurityCenterConnectionSettings>(),
                    new ConnectorLanguageSettings(CultureInfo.GetCultureInfo(svmConfig.SvmSettings.KscSettings.Language)),
                    new SvmAccountSettings(
                        new KlConfigPasswordSettings(klConfigAccount.Password),
                        new RootAccountAccessSettings(rootAccount.AllowSshAccess == true),
                        new RootAccountPasswordSettings(rootAccount.Password)),
                    settingsManager.GetSettings<SvmNameSettings>(),
                    settingsManager.GetSettings<NetworkListSettings>(),
                    settingsManager.GetSettingsOrDefault<DnsServerSettings>()));
                // Every registered setting is logged under the SVM name, so the log shows the full
                // configuration before deployment starts.
                settingsManager.LogAllSettings(svmName, logger);

                var deploymentToken = deploymentTarget.CreateDeploymentToken();

                // Rollback reuses the same settings, token and logger as the forward deployment.
                rollbackInfo.SettingsProvider = settingsManager;
                rollbackInfo.DeploymentToken = deploymentToken;
                rollbackInfo.Logger = logger;

                executionToken.SetRollbackInfo(rollbackInfo);

                // RunDeploySvmSteps returns the new SVM's id, which becomes the task result.
                var svmId = await RunDeploySvmSteps(executionToken, deploymentToken, settingsManager, logger);

                return new DeploySvmTaskResult { SvmId = svmId };
            }
            catch (SvmImageNotFoundException ex)
            {
                throw new TaskFailedException(ErrorCode.DEPLOY_SvmImageNotFound, ex);
            }
            catch (InfrastructureNotFoundException ex)
            {
                throw new TaskFailedException(ErrorCode.DEPLOY_InfrastructureNotFound, ex);
            }
            catch (DiagnosticsException ex)
            {
                // The diagnostics problem decides the error code, so each problem maps to its own
                // failure code.
                throw new TaskFailedException(ex.Problem.ToErrorCode(), ex);
            }
        }

        /// <summary>
        /// For a VmsHost, the names of VMs across the whole cluster are returned, so a name clash
        /// anywhere in the cluster is caught. Otherwise only this hypervisor's machines are listed.
        /// Any exception is logged as a warning and an empty array is returned, so the
        /// duplicate-name check passes.
        /// </summary>
        private string[] GetHostVirtualMachineNames(HostAdapter hostAdapter, IComponentLogger logger)
        {
            try
            {
                return hostAdapter.Hypervisor is VmsHost vmsHost
                    ? vmsHost.ClusterWideVmNames.ToArray()
                    : hostAdapter.Hypervisor.Machines.Select(virtualMachine => virtualMachine.Name).ToArray();
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Failed to get names of virtual machines on host");
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Adds nothing to the base parameters; it exists only to close the generic type arguments
        /// of this blueprint.
        /// </summary>
        public class DeploySvmBlueprintParameters : DeployBlueprintParametersBase
        {
        }

        /// <summary>
        /// XmlType makes the rollback info serialize under the element type name
        /// deploySvmRollbackInfo.
        /// </summary>
        [XmlType("deploySvmRollbackInfo")]
        public class DeploySvmBlueprintRollbackInfo : DeploySvmBlueprintRollbackInfoBase
        {
        }
    }
}
