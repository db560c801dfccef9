/*
 * Builds a job that runs a list of shell commands over one SSH connection to a virtual machine,
 * and copies MAC addresses from the machine's adapters into static network settings.
 * CreateConfigurationJob wraps ConfigureVirtualMachine in a TaskJob and returns it unstarted. When
 * the job runs, ConfigureVirtualMachine checks for cancellation before each command, hands the
 * command to ProcessSshCommand and spreads the remaining progress evenly across the commands.
 * ProcessSshCommand counts a command as successful only when its standard output contains the
 * KLCONFIG OK marker. UpdateNetworkListWithMacAddress is separate from the job and edits the
 * settings object in place.
 */
using System.Linq;
using Daldario.Unix.Ssh.Common;
using Daldario.Unix.Ssh.Exceptions;
using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.VIIS.Logging;
using System;
using System.Collections.Generic;
using NetworkAdapterSettings = Daldario.Viis.Hypervisors.Deployment.Settings.NetworkAdapterSettings;

namespace Daldario.Viis.Hypervisors.Deployment
{
    /// <summary>
    /// Contains methods that help to configure virtual machine (defined on the SVM).
    /// </summary>
    public static class ConfigureVirtualMachineHelper
    {
        /// <summary>
        /// The marker may appear anywhere in standard output, not only as a whole line, and
        /// string.Contains(string) compares ordinally, so case must match.
        /// </summary>
        private const string CommandSuccededFlag = "KLCONFIG OK";

        public static TaskJob CreateConfigurationJob(string jobName, IList<ISshCommand> sshCommands, Func<ISshClient> createConnectedSshClient, IComponentLogger logger)
        {
            return new TaskJob(jobName, (progressToken, cancellationToken) =>
            {
                using ISshClient connectedSshClient = createConnectedSshClient();
                ConfigureVirtualMachine(sshCommands, connectedSshClient, progressToken, cancellationToken, logger);
            });
        }

        private static void ProcessSshCommand(ISshClient connectedSshClient, ISshCommand sshCommand, IComponentLogger logger)
        {
            logger.Debug(KlConfigLogMessageFormatter.GetKlConfigLogMessage(sshCommand));
            SshCommandResult sshCommandResult = connectedSshClient.RunCommandInteractive(sshCommand.ShellCommand, sshCommand.InteractiveResponse);
            string sshCommandResultStandardStreamOutput = sshCommandResult.StandardStreamOutput;
            // A command without the marker throws only when ThrowOnFail is set. Otherwise
            // execution falls through to the debug log, and the caller goes on to the next
            // command.
            if (!sshCommandResultStandardStreamOutput.Contains(CommandSuccededFlag))
            {
                string sshCommandResultErrorStreamOutput = sshCommandResult.ErrorStreamOutput;
                if (sshCommand.ThrowOnFail)
                {
                    // The error stream becomes the inner exception's message, while the standard
                    // output is passed to the SshCommandException itself.
                    throw new SshCommandException(sshCommand.ShellCommand, sshCommandResultStandardStreamOutput, new Exception("ErrorOutput: '" + sshCommandResultErrorStreamOutput + "'"));
                }
            }
            logger.Debug("Ssh command result: " + sshCommandResultStandardStreamOutput);
        }

        private static void ConfigureVirtualMachine(ICollection<ISshCommand> commands, ISshClient sshClient, ProgressToken progressToken, JobCancellationToken cancellationToken, IComponentLogger logger)
        {
            // Whatever progress remains is split evenly across the commands. For example, progress
            // 40 with 3 commands gives a step of 20, so progress reads 60, 80 and 100 after each
            // command. The running double sum is truncated to int on each assignment.
            var progressStep = (100.0 - progressToken.Progress) / commands.Count;
            double currentProgress = progressToken.Progress;
            foreach (ISshCommand command in commands)
            {
                cancellationToken.PerformCancellationIfRequested();

                try
                {
                    ProcessSshCommand(sshClient, command, logger);
                }
                catch (OperationCanceledException)
                {
                    logger.Warn("Ssh commands processing has been cancelled");
                    // Rechecks the token. When this call returns, the caught exception is
                    // swallowed, progress still advances and the next command runs.
                    cancellationToken.PerformCancellationIfRequested();
                }
                progressToken.Progress = (int)(currentProgress += progressStep);
            }
        }

        public static void UpdateNetworkListWithMacAddress(IVirtualMachine svm, NetworkListSettings networkList, IComponentLogger logger)
        {
            if (svm is null)
            {
                logger.Warn("No network adapters were found for null SVM.");
                return;
            }

            var networkAdapters = svm.NetworkAdapters?.ToArray();
            if (networkAdapters is null || networkAdapters.IsEmpty())
            {
                logger.Warn($"No network adapters were found for SVM '{svm.Name}'.");
                return;
            }

            foreach (var networkSettings in networkList.NetworkSettingsCollection)
            {
                // Only statically addressed entries get a MAC. All other entries are skipped
                // without logging.
                if (networkSettings.AddressingType == NetworkAddressingType.Static)
                {
                    // Entries are matched to adapters by attached network name. Two null names
                    // compare equal, so an entry without a network matches the first adapter that
                    // also has none.
                    var foundAdapter = networkAdapters.FirstOrDefault(x => x.AttachedNetwork?.Name == networkSettings.AttachedNetwork?.Name);
                    if (foundAdapter?.MacAddress?.HasValue == true)
                    {
                        networkSettings.MacAddress = foundAdapter.MacAddress!;
                        logger.Debug($"Found macaddress {foundAdapter.MacAddress} for network {networkSettings.AttachedNetwork?.Name}");
                        continue;
                    }
                    
                    // A missing adapter or MAC is only logged. The entry keeps whatever MacAddress
                    // it already had, and the loop continues.
                    logger.Error($"Failed to find macaddress for network {networkSettings.AttachedNetwork?.Name}");
                }
            }
            }
        }
}
