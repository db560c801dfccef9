/*
 * Reconfigures a security virtual machine over an already connected SSH client.
 * ReconfigureVirtualMachine starts one outer job. Inside that job, the settings provider is turned
 * into a recipe: an ordered list of klconfig SSH commands plus a flag that says whether this class
 * must reboot the machine. The recipe becomes job factories that a queue processor runs: the
 * command-processing job first, then an optional reboot job. Commands run one by one on the shared
 * client, with a fixed pause after any networking restart.
 */
using System.Collections.ObjectModel;
using Daldario.Unix.Ssh.Common;
using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Unix.Ssh.KlconfigCommands.Commands;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using IPAddress = System.Net.IPAddress;

namespace Daldario.Viis.Hypervisors.Deployment;

/// <summary>
/// Performs the reconfiguration of the security virtual machine: changes the settings of the network card, 
/// network settings, passwords, and so on.
/// </summary>
public class SvmReconfigurer
{
    private readonly IVirtualMachine _svm;
    /// <summary>
    /// Used only for job names, log messages and creating the child logger.
    /// </summary>
    private readonly HostAddress _svmAddress;
    private readonly IComponentLogger _logger;

    /// <summary>
    /// Performs the reconfiguration of the security virtual machine.
    /// </summary>
    /// <param name="svm">
    /// Security virtual machine.
    /// </param>
    /// <param name="svmAddress">
    /// Security virtual machine address.
    /// </param>
    /// <param name="parentComponentLogger">
    /// Parent logger.
    /// </param> 
    public SvmReconfigurer(IVirtualMachine svm, HostAddress svmAddress, IComponentLogger parentComponentLogger)
    {
        _svm = svm;
        _svmAddress = svmAddress;

        _logger = parentComponentLogger.CreateChildLogger(GetType(), svmAddress.AsString);
    }

    /// <summary>
    /// Applies the specified settings to svm.
    /// </summary>
    /// <param name="connectedSshClient">SSH client connected to svm.</param>
    /// <param name="settingsProvider">Provider of the settings to apply.</param>
    /// <param name="isSvmRestartPlannedAfterReconfiguration">Whether svm restart is planned after reconfiguration.</param>
    /// <returns>The reconfiguration job.</returns>
    public IJob ReconfigureVirtualMachine(ISshClient connectedSshClient,
        ISettingsProvider settingsProvider,
        bool isSvmRestartPlannedAfterReconfiguration = false) =>
        TaskJob.StartNew($"Svm {_svmAddress} reconfiguration",
                (progressToken, cancellationToken) =>
                {
                    // The recipe is built inside the job body, not when ReconfigureVirtualMachine
                    // is called.
                    var reconfigurationRecipe = CreateSvmReconfigurationRecipe(settingsProvider,
                        isSvmRestartPlannedAfterReconfiguration);

                    // The queue receives the klconfig command job first and the optional reboot
                    // second. Progress and cancellation of the outer job are forwarded to the
                    // queue, and the outer job waits for the queue to finish before logging and
                    // rethrowing any failure.
                    JobQueueProcessor.Start(
                            GetReconfigurationJobStarters(connectedSshClient, reconfigurationRecipe),
                            _logger)
                        .SendProgressTo(progressToken)
                        .HandleCancellationRequestFrom(cancellationToken)
                        .WaitCompletion()
                        .LogAndThrowIfFailed(_logger);
                },
                _logger)
            .OnSuccess(it =>
                {
                    // Runs only when the whole reconfiguration job succeeds.
                    _logger.Debug($"Configuration of VM {_svmAddress} has been completed");
                }
            );

    /// <summary>
    /// Returns factories rather than started jobs, so each job is created only when the queue
    /// processor invokes its delegate.
    /// </summary>
    private ReadOnlyCollection<Func<IJob>> GetReconfigurationJobStarters(
        ISshClient connectedSshClient,
        SvmReconfigurationRecipe svmReconfigurationRecipe)
    {
        var result = new List<Func<IJob>> {
                () => ProcessKLConfigReconfigurationCommands(svmReconfigurationRecipe.ReconfigurationCommands,
                connectedSshClient)
            };

        // The reboot factory is appended after the command factory, and only when the recipe asks
        // for a restart.
        result.AddIf(()=> svmReconfigurationRecipe.IsSvmRestartRequired, () => _svm.Reboot(_logger));

        return new ReadOnlyCollection<Func<IJob>>(result);
    }

    /// <summary>
    /// Runs the commands strictly in list order on the single SSH client and updates progress after
    /// each one. The cancellation token is discarded, so once started the loop continues until
    /// every command has run or one throws.
    /// </summary>
    private IJob ProcessKLConfigReconfigurationCommands(ReadOnlyCollection<ISshCommand> svmReconfigurationCommands,
               ISshClient connectedSshClient) =>
            TaskJob.StartNew($"Process klconfig reconfiguration commands for {_svmAddress}",
                (progressToken, _) =>
                {
                    // The counter is sized to the command count, so each finished command advances
                    // progress by one step out of Count.
                    var progressCounter = new ProgressCounter(svmReconfigurationCommands.Count);

                    svmReconfigurationCommands.ForEach(svmReconfigurationCommand =>
                    {
                        svmReconfigurationCommand.Process(connectedSshClient);
                        // Called after the command has run, so the pause sits between a networking
                        // restart and the next command.
                        WaitForSvmNetworkRestart(svmReconfigurationCommand);

                        progressCounter.RegisterTaskCompletion();
                        progressToken.Progress = progressCounter.CurrentProgress;
                    });
                });

    private void WaitForSvmNetworkRestart(ISshCommand svmReconfigurationCommand)
    {
        // Only a ManageServicesCommand that restarts Networking triggers the pause. Every other
        // command returns at once.
        if (svmReconfigurationCommand is ManageServicesCommand manageServicesCommand
            && manageServicesCommand.ServiceName == ServiceName.Networking
            && manageServicesCommand.ServiceAction == ServiceAction.Restart)
        {
            // Fixed 20-second blocking sleep on the job's thread. Thread.Sleep cannot be
            // interrupted by the cancellation token.
            var waitTime = TimeSpan.FromSeconds(20);
            _logger.Debug($"Sleep for {waitTime}");
            Thread.Sleep(waitTime);
        }
    }

    private SvmReconfigurationRecipe CreateSvmReconfigurationRecipe(ISettingsProvider svmSettingsProvider,
        bool isSvmRestartPlannedAfterReconfiguration)
    {
        var reconfigurationCommandsSequence = CreateSvmReconfigurationCommandsSequence(svmSettingsProvider,
            isSvmRestartPlannedAfterReconfiguration,
            out var isSvmRestartRequired);

        // Example: if network list settings are present and the caller plans no restart, the
        // result is true. If the caller plans a restart, the result is false, so this class queues
        // no reboot of its own.
        var isAdapterChangingRestartRequired = !isSvmRestartPlannedAfterReconfiguration && isSvmRestartRequired;
        var result = new SvmReconfigurationRecipe(isAdapterChangingRestartRequired, reconfigurationCommandsSequence);

        return result;
    }

    /// <summary>
    /// Builds commands in a fixed order: klconfig password, network reset, network list commands,
    /// root SSH access, root password, security center connection, DNS, then the finalizer's
    /// commands. Each block is added only if its settings type is present.
    /// </summary>
    private ReadOnlyCollection<ISshCommand> CreateSvmReconfigurationCommandsSequence(
        ISettingsProvider svmSettingsProvider,
        bool isSvmRestartPlannedAfterReconfiguration,
        out bool isSvmRestartRequired)
    {
        var resultSequence = new List<ISshCommand>();
        var svmReconfigurationFinalizer = new SvmReconfigurationFinalizer();

        if (svmSettingsProvider.AreSettingsPresent<KlConfigPasswordSettings>())
        {
            var klConfigPasswordSettings = svmSettingsProvider.GetSettings<KlConfigPasswordSettings>();
            resultSequence.Add(new PasswdCommand(SvmAccountType.Klconfig,
                klConfigPasswordSettings.Password,
                _logger));
        }

        // Only the presence of SvmNetworkAdaptersSettings matters here, since its contents are
        // never read. The reset comes before any network list commands.
        if (svmSettingsProvider.AreSettingsPresent<SvmNetworkAdaptersSettings>())
        {
            resultSequence.Add(new ResetNetworkCommand(_logger));
        }

        if (svmSettingsProvider.AreSettingsPresent<NetworkListSettings>())
        {
            var networkListSettings = svmSettingsProvider.GetSettings<NetworkListSettings>();
            var networkCommands = NetworkCommandsBuilder.BuildNetworkCommands(networkListSettings, _logger);
            resultSequence.AddRange(networkCommands);

            // This is the only place in the method that requests SvmReboot, so it alone decides
            // isSvmRestartRequired.
            svmReconfigurationFinalizer.RegisterRequestFor(ReconfigurationFinalActions.SvmReboot);
        }

        if (svmSettingsProvider.AreSettingsPresent<RootAccountAccessSettings>())
        {
            var rootAccountAccessSettings = svmSettingsProvider.GetSettings<RootAccountAccessSettings>();

            resultSequence.Add(new PermitRootLoginCommand(rootAccountAccessSettings.IsAccessibleViaSsh, _logger));
            // Root access and root password changes both register the same SSH daemon restart
            // request with the finalizer.
            svmReconfigurationFinalizer.RegisterRequestFor(ReconfigurationFinalActions.SshDaemonRestart);
        }

        if (svmSettingsProvider.AreSettingsPresent<RootAccountPasswordSettings>())
        {
            var rootAccountPasswordSettings = svmSettingsProvider.GetSettings<RootAccountPasswordSettings>();
            resultSequence.Add(new PasswdCommand(SvmAccountType.Root, rootAccountPasswordSettings.Password, _logger));

            svmReconfigurationFinalizer.RegisterRequestFor(ReconfigurationFinalActions.SshDaemonRestart);
        }

        if (svmSettingsProvider.AreSettingsPresent<SecurityCenterConnectionSettings>())
        {
            var securityCenterConnectionSettings = svmSettingsProvider.GetSettings<SecurityCenterConnectionSettings>();
            // The address and both ports are passed as text, with the SSL port ahead of the plain
            // port.
            var connectToSecurityCenterCommand = new NagentCommand(securityCenterConnectionSettings.Address.AsString,
                securityCenterConnectionSettings.SslPort.ToString(),
                securityCenterConnectionSettings.Port.ToString(),
                _logger);

            resultSequence.Add(connectToSecurityCenterCommand);
        }

        if (svmSettingsProvider.AreSettingsPresent<DnsServerSettings>())
        {
            var dnsServerSettings = svmSettingsProvider.GetSettings<DnsServerSettings>();
            // The preferred DNS server, when set, leads the search list, followed by the
            // alternatives in their given order.
            var command = new DnsCommand(dnsServerSettings.ExtractDnsServerSearchList(), _logger);

            resultSequence.Add(command);
        }

        // When the caller plans a restart, the finalizer's commands are not appended. Its reboot
        // request is still read below.
        if (!isSvmRestartPlannedAfterReconfiguration)
        {
            resultSequence.AddRange(svmReconfigurationFinalizer.CreateSshCommandsToCompleteReconfiguration(_logger));
        }

        // True exactly when network list settings were present, whatever the caller planned.
        isSvmRestartRequired = svmReconfigurationFinalizer.RequestedCompletionActions
            .HasFlag(ReconfigurationFinalActions.SvmReboot);
        var result = new ReadOnlyCollection<ISshCommand>(resultSequence);

        return result;
    }

}
