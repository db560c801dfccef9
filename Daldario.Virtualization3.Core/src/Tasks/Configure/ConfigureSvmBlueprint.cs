/*
 * Applies an SVM's stored configuration to an already deployed SVM by turning that configuration
 * into reconfiguration steps and running them. The task resolves the infrastructure, requires the
 * deployment location to be a host adapter, and looks up the SVM's inventory object. It then
 * registers one settings object in a SettingsManager for each configuration part that is present:
 * networks, DNS, account passwords, root SSH access and the security center connection. Those
 * settings are logged, converted into steps by CommonReconfigurationActions and run by
 * RunReconfigureSvmSteps, whose bool becomes the task result. Infrastructure-not-found and
 * diagnostics exceptions are rethrown as TaskFailedException with matching error codes.
 */
namespace Daldario.Virtualization3.Core.Tasks.Configure
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Configuration;
    using Daldario.VIIS.Logging;
    using Daldario.VIIS.Logging.Filters.Attributes;
    using Daldario.Viis.Hypervisors.Common.Extensions;
    using Daldario.Viis.Hypervisors.Core;
    using Daldario.Viis.Hypervisors.Core.Exceptions;
    using Daldario.Viis.Hypervisors.Core.Extensions;
    using Daldario.Viis.Hypervisors.Core.Interfaces;
    using Daldario.Viis.Hypervisors.Core.Jobs;
    using Daldario.Viis.Hypervisors.Deployment.Settings;
    using Daldario.Viis.Hypervisors.SettingsManagement;
    using Daldario.Viis.Hypervisors.SettingsManagement.Extensions;
    using Daldario.Viis.Infrastructures.Model;
    using Daldario.Viis.Infrastructures.Model.Exceptions;
    using Daldario.Viis.Tasks.Interfaces;
    using Daldario.Viis.Tasks.Interfaces.Exceptions;
    using Daldario.Virtualization3.Core.InventoryAdapters;
    using Daldario.Virtualization3.Interfaces;
    using Daldario.Virtualization3.Interfaces.Models;
    using Daldario.Virtualization3.Interfaces.Models.Scenarios;
    using Daldario.Virtualization3.Interfaces.Models.Settings;
    using NetworkAddressingType = Daldario.Virtualization3.Interfaces.Models.NetworkAddressingType;

    [SvmManagementLogTarget]
    public class ConfigureSvmBlueprint : ConfigureSvmBlueprintBase<
        ConfigureSvmBlueprint.ConfigureSvmBlueprintParameters,
        bool,
        ConfigureSvmBlueprint.ConfigureSvmBlueprintRollbackInfo>
    {
        public ConfigureSvmBlueprint(
            ITaskManager taskManager,
            IRemotePortChecker remotePortChecker,
            ISshClientFactory sshClientFactory,
            IConfigDataProvider configDataProvider)
            : base(taskManager, remotePortChecker, sshClientFactory, configDataProvider)
        {
        }

        protected override async Task<bool> InvokeAsyncCore(
            TaskExecutionToken<ConfigureSvmBlueprintParameters, ConfigureSvmBlueprintRollbackInfo> executionToken)
        {
            // The child logger is tagged with this type and the task id, so every later log line
            // and the settings dump can be traced to this task run.
            var logger = executionToken.Parameter.Logger.CreateChildLogger(GetType(), executionToken.TaskInfo.Id);
            var svmConfig = executionToken.Parameter.SvmConfig;
            var deploymentTargetSvmId = svmConfig.DeploymentInfo.DeploymentTarget.SvmId;

            try
            {
                var infrastructure = await executionToken.Parameter.InfrastructurePool
                    .GetInfrastructureAsync(svmConfig.DeploymentInfo.DeploymentTarget.InfrastructureId);

                // The check fails both when the id is unknown and when it resolves to something
                // other than a HostAdapter; either case ends in DEPLOY_HostNotFound. The host
                // adapter is needed later to resolve network ids.
                if (!infrastructure.TryGetInventoryObject(
                        svmConfig.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id,
                        out var hostInventoryObject)
                    || !(hostInventoryObject is HostAdapter hostAdapter))
                {
                    var deploymentTargetFailedException = new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_HostNotFound);
                    deploymentTargetFailedException.Data["hostId"] =
                        svmConfig.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id;

                    throw deploymentTargetFailedException;
                }

                var svmInventoryObject = GetSvmInventoryObject(infrastructure, deploymentTargetSvmId);

                // A null Settings yields null here, and the null-conditional check below then
                // skips networking; any other non-null type than CommonDeploymentSettings throws
                // InvalidCastException, which this method does not catch.
                var deploymentSettings = ((CommonDeploymentSettings)svmConfig.DeploymentInfo.Settings);

                var settingsManager = new SettingsManager();
                // A null or empty NetworkSettings list registers neither network settings nor
                // adapter settings, so no network step receives input.
                if (deploymentSettings?.NetworkSettings?.Any() ?? false)
                {
                    var networkAdapterSettings = new List<NetworkAdapterSettings>();

                    // Device list defines adapters sequence.
                    var virtualNetworkAdapters = new List<NetworkAdapter>();

                    foreach (var networkSettings in deploymentSettings.NetworkSettings)
                    {
                        // Ids are matched case-insensitively and the first match wins, so "NET-1"
                        // in the settings finds a host network with id "net-1".
                        var network = hostAdapter.Networks.Value.FirstOrDefault(
                            network => string.Equals(networkSettings.NetworkId, network.Id, StringComparison.OrdinalIgnoreCase));

                        // A configured network that the host does not expose stops the whole task
                        // with DEPLOY_NetworkNotFound and the missing id.
                        if (network == null)
                        {
                            var networkNotFoundException =
                                new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_NetworkNotFound);

                            networkNotFoundException.Data["networkId"] =
                                networkSettings.NetworkId;

                            throw networkNotFoundException;
                        }

                        // Static IP details are built only for Static addressing; every other
                        // addressing type carries null. Both lists grow in NetworkSettings order,
                        // so index i in each refers to the same network.
                        networkAdapterSettings.Add(
                            new NetworkAdapterSettings(
                                network,
                                networkSettings.IsPrimary,
                                CommonReconfigurationActions.ToNetworkAddressingType(networkSettings.NetworkAddressingType),
                                networkSettings.NetworkAddressingType == NetworkAddressingType.Static
                                    ? new StaticIpAddressSettings(
                                        networkSettings.IpAddress,
                                        networkSettings.Mask,
                                        networkSettings.Gateway)
                                    : null));

                        // The MAC address is read from the SVM's virtual machine for this network,
                        // which pairs each configured network with the adapter the VM actually has
                        // on it.
                        virtualNetworkAdapters.Add(
                            new NetworkAdapter(
                                network,
                                svmInventoryObject.VirtualMachine.GetMacAddressOfAdapter(network)));
                    }

                    // The flag is true only for an OpenStack infrastructure with at least one
                    // Static entry: OpenStack with one DHCP and one Static network gives true,
                    // while any other infrastructure type gives false even when all entries are
                    // Static.
                    settingsManager.RegisterSettings(
                        new NetworkListSettings(
                            networkAdapterSettings,
                            infrastructure.InfrastructureInfo.Type == InfrastructureType.OpenStack
                            && deploymentSettings.NetworkSettings.Any(
                                x => x.NetworkAddressingType == NetworkAddressingType.Static)));

                    settingsManager.RegisterSettings(new SvmNetworkAdaptersSettings(virtualNetworkAdapters.CastToReadOnly<INetworkAdapter>()));
                }

                // IPAddress.Parse throws on a malformed Main address, and that exception is not
                // caught here; a blank or whitespace Alternative yields an empty alternative list
                // instead of a parse attempt.
                if (svmConfig.SvmSettings.DnsSettings != null)
                {
                    settingsManager.RegisterSettings(
                        new DnsServerSettings(
                            IPAddress.Parse(svmConfig.SvmSettings.DnsSettings.Main),
                            !string.IsNullOrWhiteSpace(svmConfig.SvmSettings.DnsSettings.Alternative)
                                ? new[] { IPAddress.Parse(svmConfig.SvmSettings.DnsSettings.Alternative) }
                                : Array.Empty<IPAddress>()));
                }

                // The KLConfig password is registered whenever the account object exists, even
                // with an empty password, unlike the root password below, which needs a non-blank
                // value.
                if (svmConfig.SvmSettings.SvmAccountsSettings?.KLConfigAccount != null)
                {
                    settingsManager.RegisterSettings(
                        new KlConfigPasswordSettings(svmConfig.SvmSettings.SvmAccountsSettings.KLConfigAccount.Password));
                }

                if (!string.IsNullOrWhiteSpace(
                        svmConfig.SvmSettings.SvmAccountsSettings?.RootAccount?.Password))
                {
                    settingsManager.RegisterSettings(
                        new RootAccountPasswordSettings(
                            svmConfig.SvmSettings.SvmAccountsSettings.RootAccount.Password));
                }

                // A null AllowSshAccess registers nothing, leaving root SSH access unchanged;
                // otherwise its true or false value is registered as given.
                if (svmConfig.SvmSettings.SvmAccountsSettings?.RootAccount?.AllowSshAccess != null)
                {
                    settingsManager.RegisterSettings(
                        new RootAccountAccessSettings(
                            svmConfig.SvmSettings.SvmAccountsSettings.RootAccount.AllowSshAccess == true));
                }

                if (svmConfig.SvmSettings.KscSettings != null)
                {
                    settingsManager.RegisterSettings(SecurityCenterConnectionSettings.Create(
                        svmConfig.SvmSettings.KscSettings.Address,
                        svmConfig.SvmSettings.KscSettings.Port,
                        svmConfig.SvmSettings.KscSettings.SslPort)
                    );
                }

                // The settings are logged after all of them are registered and before steps are
                // built, so the log shows exactly the input the steps receive.
                settingsManager.LogAllSettings(deploymentTargetSvmId, logger);

                // The steps are derived only from what was registered above, together with the
                // port checker, SSH client factory, target VM and SVM password.
                var stepsByType = CommonReconfigurationActions.CreateSvmConfigurationSteps(
                    settingsManager,
                    _remotePortChecker,
                    _sshClientFactory,
                    svmInventoryObject.VirtualMachine,
                    svmConfig.SvmSettings.Password,
                    logger);

                return await RunReconfigureSvmSteps(
                        svmInventoryObject,
                        executionToken,
                        stepsByType,
                        logger);
            }
            catch (InfrastructureNotFoundException e)
            {
                // Only exceptions raised inside the try are mapped; a TaskFailedException thrown
                // above passes through unchanged, as does any other exception type.
                throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_InfrastructureNotFound, e);
            }
            catch (DiagnosticsException e)
            {
                // The diagnostics problem is translated into a task error code, and the original
                // exception is kept as the inner exception.
                throw new TaskFailedException(ProblemCodeConverter.ToErrorCode(e.Problem), e);
            }
        }

        public class ConfigureSvmBlueprintParameters : SvmScenarioParametersBase
        {
        }

        /// <summary>
        /// The XML type name fixes how the empty rollback info is serialized; no state is recorded
        /// for rollback.
        /// </summary>
        [XmlType("configureSvmRollbackInfo")]
        public class ConfigureSvmBlueprintRollbackInfo
        {
        }
    }
}
