/*
 * Takes the parts of an SVM's configuration and registers each under its type in SettingsProvider.
 * It then builds the klconfig commands that apply them, in a fixed order of addition.
 */
using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Unix.Ssh.KlconfigCommands.Commands;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Everything a newly deployed security virtual machine is configured with, and the klconfig
/// commands that configure it: the configuration account's password, the network, the root
/// account, the Security Center connection and DNS, then the restarts they need.
/// </summary>
public class SvmConfigurationSettings : ComplexSettings
{
    public SvmConfigurationSettings(
        IComponentLogger logger,
        SecurityCenterConnectionSettings securityCenterConnectionSettings,
        ConnectorLanguageSettings connectorLanguageSettings,
        SvmAccountSettings svmAccountSettings,
        SvmNameSettings svmNameSettings,
        NetworkListSettings networkListSettings,
        DnsServerSettings? dnsServerSettings)
    {
        // Keys are exact types. The DNS entry is added below only when DNS settings are given.
        SettingsProvider = new Dictionary<Type, object>
        {
            { typeof(SecurityCenterConnectionSettings), securityCenterConnectionSettings },
            { typeof(ConnectorLanguageSettings), connectorLanguageSettings },
            { typeof(SvmAccountSettings), svmAccountSettings },
            { typeof(SvmNameSettings), svmNameSettings },
            { typeof(NetworkListSettings), networkListSettings },
        };

        var commands = new List<ISshCommand>
        {
            new PasswdCommand(SvmAccountType.Klconfig, svmAccountSettings.KlConfigPassword.Password, logger)
        };
        // NetworkCommandsBuilder may contribute any number of commands, placed after the klconfig
        // password change.
        commands.AddRange(NetworkCommandsBuilder.BuildNetworkCommands(networkListSettings, logger));
        // Always added, with yes or no taken from the root account's SSH access.
        commands.Add(new PermitRootLoginCommand(svmAccountSettings.RootAccountAccess.IsAccessibleViaSsh, logger));
        // Without a root password no root passwd command is added.
        if (svmAccountSettings.RootAccountPassword is not null)
        {
            commands.Add(new PasswdCommand(SvmAccountType.Root, svmAccountSettings.RootAccountPassword.Password, logger));
        }

        // Arguments go in NagentCommand's order: address, SSL port, then port, each port converted
        // with ToString.
        commands.Add(new NagentCommand(securityCenterConnectionSettings.Address.AsString,
            securityCenterConnectionSettings.SslPort.ToString(), securityCenterConnectionSettings.Port.ToString(), logger));
        // When null, neither the settings entry nor a DNS command is added.
        if (dnsServerSettings is not null)
        {
            SettingsProvider.Add(typeof(DnsServerSettings), dnsServerSettings);
            commands.Add(new DnsCommand(dnsServerSettings.ExtractDnsServerSearchList(), logger));
        }

        var finalizer = new SvmReconfigurationFinalizer();
        // Both restarts are requested as combined flags, and the finalizer's commands go at the
        // end of the list.
        finalizer.RegisterRequestFor(ReconfigurationFinalActions.SshDaemonRestart | ReconfigurationFinalActions.NetworkRestart);
        commands.AddRange(finalizer.CreateSshCommandsToCompleteReconfiguration(logger));
        // A read-only wrapper over the list. Commands is JSON-ignored, so the settings serialize
        // without it.
        Commands = commands.AsReadOnly();
    }

    [JsonIgnore]
    public IReadOnlyCollection<ISshCommand> Commands { get; }

    /// <summary>
    /// The base class ComplexSettings reads the registered settings through this.
    /// </summary>
    protected override Dictionary<Type, object> SettingsProvider { get; }
}
