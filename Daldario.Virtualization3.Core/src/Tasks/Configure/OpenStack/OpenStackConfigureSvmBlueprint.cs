/*
 * Applies a requested configuration to an SVM already deployed on OpenStack and returns the result
 * of the reconfiguration steps. It resolves the infrastructure, requires the deployment location
 * to be a project, and finds the SVM's inventory object. It then turns the deployment and SVM
 * settings into typed settings in a SettingsManager: networks and ports, DNS, account passwords,
 * SSH access and the Security Center connection. It logs those settings, builds the configuration
 * steps from them and runs the steps through the base class. Infrastructure-not-found and
 * diagnostics exceptions become TaskFailedException with matching error codes.
 */
using System.Net;
using System.Xml.Serialization;
using ErrorResponse;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.OpenStack;
using Daldario.Viis.Hypervisors.OpenStack.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.SettingsManagement.Extensions;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Virtualization3.Core.InventoryAdapters;
using Daldario.Virtualization3.Core.InventoryAdapters.OpenStack;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;
using Daldario.Virtualization3.Interfaces.Models.Settings;
using Daldario.Virtualization3.Interfaces.Models.Settings.OpenStack;
using OpenstackClient.Model;
using Configuration;

namespace Daldario.Virtualization3.Core.Tasks.Configure.OpenStack;

/// <summary>
/// The task's result is the bool returned by RunReconfigureSvmSteps, and its rollback info type
/// declares no members.
/// </summary>
[SvmManagementLogTarget]
public class OpenStackConfigureSvmBlueprint : ConfigureSvmBlueprintBase<OpenStackConfigureSvmBlueprint.ConfigureSvmBlueprintParameters, bool,
        OpenStackConfigureSvmBlueprint.ConfigureSvmBlueprintRollbackInfo>
{
    /// <summary>
    /// The port checker and SSH client factory passed to the base are later read as
    /// _remotePortChecker and _sshClientFactory when the configuration steps are built.
    /// </summary>
    public OpenStackConfigureSvmBlueprint(
        ITaskManager taskManager,
        IRemotePortChecker remotePortChecker,
        ISshClientFactory sshClientFactory,
        IConfigDataProvider configDataProvider)
        : base(
            taskManager,
            remotePortChecker,
            sshClientFactory,
            configDataProvider)
    {
    }

    /// <summary>
    /// Lookups come first, then settings registration, then logging, and only then step creation
    /// and execution, so a missing project or network fails the task before any step runs.
    /// </summary>
    protected override async Task<bool> InvokeAsyncCore(
        TaskExecutionToken<ConfigureSvmBlueprintParameters, ConfigureSvmBlueprintRollbackInfo> executionToken)
    {
        // The child logger is tied to this type and the task ID, so log lines from every step can
        // be traced to this task run.
        var logger = executionToken.Parameter.Logger.CreateChildLogger(GetType(), executionToken.TaskInfo.Id);
        var svmConfig = executionToken.Parameter.SvmConfig;
        // The SVM ID is used both to find the SVM's inventory object and to label the settings
        // log.
        var svmId = svmConfig.DeploymentInfo.DeploymentTarget.SvmId;

        try
        {
            // If resolving the infrastructure throws InfrastructureNotFoundException, the catch at
            // the end maps it to DEPLOY_InfrastructureNotFound.
            var infrastructure = await executionToken.Parameter.InfrastructurePool
                .GetInfrastructureAsync(svmConfig.DeploymentInfo.DeploymentTarget.InfrastructureId);

            // A missing object and an object of another kind, such as a host, both end in
            // DEPLOY_ProjectNotFound; the type check runs only after the lookup succeeds.
            if (!infrastructure.TryGetInventoryObject(
                 svmConfig.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id,
                 out var inventoryObject)
             || inventoryObject is not ProjectAdapter projectAdapter)
            {
                // The requested location ID is put in the exception data so the error can name the
                // project that was not found.
                throw new TaskFailedException(ErrorCode.DEPLOY_ProjectNotFound)
                {
                    Data = { { "projectId", svmConfig.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id } }
                };
            }

            // The SVM's VirtualMachine from this object supplies the MAC addresses below and is
            // also the target of the configuration steps.
            var svmInventoryObject = GetSvmInventoryObject(infrastructure, svmId);

            // A new manager is made on each call, so settings from an earlier task never carry
            // over.
            var settingsManager = new SettingsManager();
            // When the settings are not the OpenStack type, the whole network block is skipped and
            // no network settings are registered.
            if (svmConfig.DeploymentInfo.Settings is OpenStackDeploymentSettings settings)
            {
                if (settings.NetworkSettings?.Any() == true)
                {
                    // networkAdapters holds guest addressing, ports holds the OpenStack port
                    // requests, and networkInterfaces pairs each network with the SVM's MAC
                    // address on it.
                    var networkAdapters = new List<NetworkAdapterSettings>();
                    var ports = new List<Port>();
                    var networkInterfaces = new List<NetworkAdapter>();

                    // For example, network A with two ports and network B with one port give three
                    // entries in each list, in the order A1, A2, B1.
                    foreach (var networkSettings in settings.NetworkSettings)
                    {
                        // A network is looked up by ID case-insensitively; an unknown ID stops the
                        // whole task rather than skipping that network.
                        var network = projectAdapter.Networks.Value.FirstOrDefault(x =>
                            string.Equals(networkSettings.NetworkId, x.Id, StringComparison.OrdinalIgnoreCase));
                        // The check runs before any port of this network is added, so an unknown
                        // network never leaves part of its entries in the lists.
                        if (network == null)
                        {
                            // The unknown network ID goes into the exception data so the error can
                            // report it.
                            throw new TaskFailedException(ErrorCode.DEPLOY_NetworkNotFound)
                            {
                                Data = { { "networkId", networkSettings.NetworkId } }
                            };
                        }

                        // One adapter setting, one port and one adapter-to-MAC entry are added per
                        // port, so the three lists stay the same length and in the same order.
                        foreach (var networkPortSettings in networkSettings.Ports!)
                        {
                            // Static addressing uses only the first listed IP for the guest
                            // address, while the port below receives every listed IP as a fixed
                            // IP.
                            networkAdapters.Add(new NetworkAdapterSettings(
                                                    network,
                                                    networkPortSettings.IsPrimary,
                                                    CommonReconfigurationActions
                                                        .ToNetworkAddressingType(networkPortSettings.NetworkAddressingType),
                                                    networkPortSettings.NetworkAddressingType
                                                    == Daldario.Virtualization3.Interfaces.Models.NetworkAddressingType.Static
                                                        ? new StaticIpAddressSettings(
                                                            networkPortSettings.IpAddresses!.First(),
                                                            networkPortSettings.Mask,
                                                            networkPortSettings.Gateway)
                                                        : null,
                                                    networkPortSettings.VlanId.HasValue
                                                        ? new VlanSettings(networkPortSettings.VlanId.Value)
                                                        : null));

                            // For non-static addressing FixedIps stays null.
                            ports.Add(new Port
                                          {
                                              NetworkId = networkSettings.NetworkId,
                                              FixedIps = networkPortSettings.NetworkAddressingType
                                                         == Daldario.Virtualization3.Interfaces.Models.NetworkAddressingType.Static
                                                             ? networkPortSettings.IpAddresses!
                                                                   .Select(x => new IpInfo { Ip = x }).ToArray()
                                                             : null,
                                              PortSecurityEnabled = networkPortSettings.PortSecurityEnabled,
                                              SecurityGroupIds = networkPortSettings.SecurityGroupIds
                                          });

                            // The MAC is looked up by network, so two ports on the same network
                            // get the same lookup.
                            networkInterfaces.Add(new NetworkAdapter(
                                                      network,
                                                      svmInventoryObject.VirtualMachine.GetMacAddressOfAdapter(
                                                          network)));
                        }
                    }

                    // These settings are registered only when at least one network setting exists;
                    // otherwise network reconfiguration gets no network settings.
                    settingsManager.RegisterSettings(new NetworkListSettings(networkAdapters));
                    // Each port takes its network ID from the settings entry, not from the
                    // looked-up network object, so its casing is kept exactly as requested.
                    settingsManager.RegisterSettings(new OpenStackPortsSettings(ports));
                    // The concrete NetworkAdapter list is exposed as a read-only list of
                    // INetworkAdapter to match what the settings type accepts.
                    settingsManager.RegisterSettings(new SvmNetworkAdaptersSettings(networkInterfaces.CastToReadOnly<INetworkAdapter>()));
                }
            }

            // A missing or blank alternative address gives an empty array, so only the main DNS
            // server is set.
            if (svmConfig.SvmSettings.DnsSettings != null)
            {
                // IPAddress.Parse throws FormatException on a malformed main or alternative DNS
                // address; that exception is not one of the caught types below.
                settingsManager.RegisterSettings(
                    new DnsServerSettings(
                        IPAddress.Parse(svmConfig.SvmSettings.DnsSettings.Main),
                        !string.IsNullOrWhiteSpace(svmConfig.SvmSettings.DnsSettings.Alternative)
                            ? new[] { IPAddress.Parse(svmConfig.SvmSettings.DnsSettings.Alternative) }
                            : []));
            }

            // Unlike the root password below, this password is registered as given, with no blank
            // check, whenever the KLConfig account is present.
            if (svmConfig.SvmSettings.SvmAccountsSettings?.KLConfigAccount != null)
            {
                settingsManager.RegisterSettings(
                    new KlConfigPasswordSettings(
                        svmConfig.SvmSettings.SvmAccountsSettings.KLConfigAccount.Password));
            }

            // A null, empty or whitespace root password is treated as "leave unchanged" and no
            // setting is registered.
            if (!string.IsNullOrWhiteSpace(svmConfig.SvmSettings.SvmAccountsSettings?.RootAccount?.Password))
            {
                // The null-conditional check above ensures that SvmAccountsSettings and
                // RootAccount are not null here.
                settingsManager.RegisterSettings(
                    new RootAccountPasswordSettings(
                        svmConfig.SvmSettings.SvmAccountsSettings.RootAccount.Password));
            }

            // A null AllowSshAccess means "leave unchanged"; false is an explicit request and is
            // registered.
            if (svmConfig.SvmSettings.SvmAccountsSettings?.RootAccount?.AllowSshAccess != null)
            {
                // Value is safe here because the check above ruled out null; true and false are
                // both passed on.
                settingsManager.RegisterSettings(
                    new RootAccountAccessSettings(
                        svmConfig.SvmSettings.SvmAccountsSettings.RootAccount.AllowSshAccess.Value));
            }

            if (svmConfig.SvmSettings.KscSettings != null)
            {
                // The address and both ports are passed to the Create factory method unchanged;
                // they are not checked here.
                settingsManager.RegisterSettings(
                    SecurityCenterConnectionSettings.Create(
                        svmConfig.SvmSettings.KscSettings.Address,
                        svmConfig.SvmSettings.KscSettings.Port,
                        svmConfig.SvmSettings.KscSettings.SslPort));
            }

            // Logging happens before any step runs, so the log records what was requested even if
            // a step later fails.
            settingsManager.LogAllSettings(svmId, logger);

            // Steps are built from whatever settings were registered above; settings left
            // unregistered are not passed in.
            var configActions = CommonReconfigurationActions.CreateSvmConfigurationSteps(
                settingsManager,
                _remotePortChecker,
                _sshClientFactory,
                svmInventoryObject.VirtualMachine,
                svmConfig.SvmSettings.Password,
                logger);

            // The executionToken is passed on so the base class can run the steps in this task's
            // context, and its bool result becomes the task result.
            return await RunReconfigureSvmSteps(svmInventoryObject, executionToken, configActions, logger);
        }
        catch (InfrastructureNotFoundException ex)
        {
            // The original exception is kept as the inner exception, and the error code is fixed
            // to infrastructure not found.
            throw new TaskFailedException(ErrorCode.DEPLOY_InfrastructureNotFound, ex);
        }
        catch (DiagnosticsException ex)
        {
            // The error code comes from the diagnostics problem carried by the exception, so
            // different problems give different task error codes.
            throw new TaskFailedException(ex.Problem.ToErrorCode(), ex);
        }
    }

    /// <summary>
    /// The parameters add nothing to the base SVM scenario parameters; logger, SVM config and
    /// infrastructure pool all come from there.
    /// </summary>
    public class ConfigureSvmBlueprintParameters : SvmScenarioParametersBase
    {
    }

    /// <summary>
    /// The XmlType attribute sets the serialized type name, and since the class has no members,
    /// serialized rollback info carries no data.
    /// </summary>
    [XmlType("configureSvmRollbackInfo")]
    public class ConfigureSvmBlueprintRollbackInfo;
}
