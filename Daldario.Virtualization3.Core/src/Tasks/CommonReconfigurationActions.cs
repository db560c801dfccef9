/*
 * Builds and runs the jobs that reconfigure a running SVM virtual machine: applying settings over
 * SSH, optionally rebuilding its network adapter list and restarting it, then validating it.
 * CreateSvmConfigurationSteps maps each ConfigStepType to a StartableJob that wraps a factory
 * lambda, and adds the network steps only when SvmNetworkAdaptersSettings are present.
 * ApplySettingsToRunningSvm and GuestInfoStart find the SVM the same way: they take the first
 * detected address that parses and answers on the SSH port, then connect as klconfig with sudo.
 * ModifySvmNetworksList queues turn-off, adapter clearing and re-creation, and turn-on, with
 * optional guest-info steps before and after that only log their failures.
 */
using System;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using System.Collections.Generic;
using System.Linq;
using Daldario.Unix.Ssh.Common;
using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Unix.Ssh.KlconfigCommands.Commands;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.SettingsManagement.Extensions;
using Daldario.VIIS.Logging;
using Daldario.Virtualization3.Core.Tasks.Configure;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Nutanix;
using Daldario.Viis.Hypervisors.OpenStack;
using Daldario.Viis.Hypervisors.OpenStack.Settings;
using Daldario.Virtualization3.Interfaces.Models;
using Daldario.Viis.Hypervisors.VmWare;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Virtualization3.Core.Tasks
{
    /// <summary>
    /// Holds no state; every member is static and gets its collaborators as parameters.
    /// </summary>
    public class CommonReconfigurationActions
    {
        /// <summary>
        /// Only Dynamic and Static have a counterpart here; any other value throws
        /// ArgumentOutOfRangeException rather than falling back to a default.
        /// </summary>
        public static Daldario.Viis.Hypervisors.Deployment.Settings.NetworkAddressingType ToNetworkAddressingType(Daldario.Virtualization3.Interfaces.Models.NetworkAddressingType addressingTypeInfo)
        {
            switch (addressingTypeInfo)
            {
                case Daldario.Virtualization3.Interfaces.Models.NetworkAddressingType.Dynamic:
                    return Daldario.Viis.Hypervisors.Deployment.Settings.NetworkAddressingType.Dynamic;
                case Daldario.Virtualization3.Interfaces.Models.NetworkAddressingType.Static:
                    return Daldario.Viis.Hypervisors.Deployment.Settings.NetworkAddressingType.Static;
                default:
                    throw new ArgumentOutOfRangeException(nameof(addressingTypeInfo));
            }
        }

        public static IDictionary<ConfigStepType, IStartableJob> CreateSvmConfigurationSteps(
            SettingsManager configurationSettings,
            IRemotePortChecker remotePortChecker,
            ISshClientFactory sshClientFactory,
            IVirtualMachine svmVirtualMachine,
            string klConfigPassword,
            IComponentLogger logger)
        {
            Dictionary<ConfigStepType, IStartableJob> result = new();
            // This one flag decides both whether the network steps are added and the
            // isSvmRestartPlannedAfterwards value given to the apply step, so the two always
            // agree.
            var svmNetworkListShouldBeModified = configurationSettings.AreSettingsPresent<SvmNetworkAdaptersSettings>();
            result.Add(ConfigStepType.SvmConfiguration,
                new StartableJob("Apply settings to running SVM",
                    () => ApplySettingsToRunningSvm(configurationSettings, svmVirtualMachine, klConfigPassword, svmNetworkListShouldBeModified, sshClientFactory, remotePortChecker, logger)));

            // With no SvmNetworkAdaptersSettings, the result holds only the SvmConfiguration and
            // SvmFunctionalityValidation entries.
            if (svmNetworkListShouldBeModified)
            {
                result.Add(ConfigStepType.NetworksReconfiguration,
                    new StartableJob("Modify SVM networks list",
                        () => ModifySvmNetworksList(remotePortChecker, sshClientFactory, svmVirtualMachine, configurationSettings, klConfigPassword, logger)));
                // ModifySvmNetworksList already ends with a TurnOn request; this entry sends
                // another TurnOn through GetTurnOnSvmJob, wrapped in an outer TaskJob.
                result.Add(ConfigStepType.StartSvm, new StartableJob("Start SVM", () => TaskJob.StartNew("Start SVM", (progressToken, cancellationToken) => GetTurnOnSvmJob(svmVirtualMachine, logger))));
            }

            // The validation password is the Password from KlConfigPasswordSettings when those
            // settings are present, otherwise the klConfigPassword argument. The settings
            // parameter of the lambda is ignored, and the VM is passed as a function.
            result.Add(ConfigStepType.SvmFunctionalityValidation,
                new StartableJob("Validate SVM functionality",
                    () => new ValidateSvmFunctionalityStep(sshClientFactory, () => svmVirtualMachine, settings => SvmConnectionSettings.CreateForConfigurationAccount(configurationSettings.GetMaybeSettings<KlConfigPasswordSettings>().ResultOr(klconfigPasswordSettings => klconfigPasswordSettings.Password, klConfigPassword)), logger).Run(configurationSettings)))
                ;

            return result;
        }

        /// <summary>
        /// Returns a TaskJob that connects to the SVM over SSH and runs SvmReconfigurer on it,
        /// waiting for it to finish. isSvmRestartPlannedAfterwards is only passed through to
        /// ReconfigureVirtualMachine.
        /// </summary>
        public static IJob ApplySettingsToRunningSvm(
            SettingsManager configurationSettings,
            IVirtualMachine svmVirtualMachine,
            string klConfigPassword,
            bool isSvmRestartPlannedAfterwards,
            ISshClientFactory sshClientFactory,
            IRemotePortChecker remotePortChecker,
            IComponentLogger logger)
        {
            return TaskJob.StartNew("Apply settings to running SVM core", (progressToken, cancellationToken) =>
            {
                // The address list is copied once, so the same addresses are logged and then
                // probed.
                var svmIP = svmVirtualMachine.IPs.ToArray();
                logger.Trace($"Detected IP addresses: '{svmIP.JoinToSemicolonSeparatedString()}'");
                // Each address that fails to parse is logged and mapped to null. Each parsed
                // address is then probed on the SSH port in turn, so a VM with three detected
                // addresses, one unparsable and one with SSH closed, keeps only the third.
                HostAddress[] reachableHostAddresses = svmIP.SelectNonDefault(ip =>
                {
                    if (!HostAddress.TryCreate(ip, out var hostAddress))
                    {
                        logger.Warn($"Cannot parse SVM IP address: {ip}");
                        return null;
                    }
                    return hostAddress;
                }
                    )
                    .Where(x => remotePortChecker.IsPortOpened(new ExplicitServiceAddress(x, ServicePort.SshPort)))
                    .ToArray();
                logger.Trace($"Reachable IP addresses: '{reachableHostAddresses.Select(x => x.ToString()).JoinToSemicolonSeparatedString()}'");

                // The first reachable address wins, so the order of svmVirtualMachine.IPs sets the
                // preference.
                var svmIp = reachableHostAddresses.FirstOrDefault();
                if (svmIp == null)
                {
                    // Having no reachable address fails the job with DoesNotHaveIP before any
                    // connection is tried.
                    throw new DiagnosticsException(ProblemCodes.DoesNotHaveIP);
                }

                using ISshClient sshClient = sshClientFactory
                    .GetConnected(svmIp.AsString, new Maybe<ServicePort>(), "klconfig", klConfigPassword, useSudoAsPrivilegedExecutor: true,
                        originalAddress: svmIp.AsString, checkKeyFingerprint: false, logger: logger);
                // The SSH session does not check the host key fingerprint and runs privileged
                // commands through sudo. It stays open until the reconfiguration job completes,
                // and is disposed when the lambda exits. A failed reconfiguration is logged and
                // rethrown, which fails this job.
                new SvmReconfigurer(svmVirtualMachine, svmIp, logger)
                    .ReconfigureVirtualMachine(sshClient, configurationSettings, isSvmRestartPlannedAfterwards)
                    .SendProgressTo(progressToken)
                    .HandleCancellationRequestFrom(cancellationToken)
                    .WaitCompletion()
                    .LogAndThrowIfFailed(logger);
            }, logger);
        }

        /// <summary>
        /// Reads both settings objects when called, before any step runs, then hands a queue of
        /// step factories to JobQueueProcessor, which returns the resulting job.
        /// </summary>
        private static IJob ModifySvmNetworksList(
            IRemotePortChecker remotePortChecker,
            ISshClientFactory sshClientFactory,
            IVirtualMachine svmVirtualMachine,
            ISettingsProvider configurationSettings,
            string klConfigPassword,
            IComponentLogger logger)
        {
            var modifiedSvmNetworkAdaptersList = configurationSettings.GetSettings<SvmNetworkAdaptersSettings>().NetworkAdapters;
            var networkSettings = configurationSettings.GetSettings<NetworkListSettings>();

            // Materialising the iterator here fixes which steps exist, based on
            // BindingInterfacesIsRequired and the adapter manager type. Each step's job is only
            // created when its factory is invoked.
            var reconfigurationSteps = GetReconfigurationSteps().ToReadOnlyCollection();
            return JobQueueProcessor.Start(reconfigurationSteps, logger);

            IEnumerable<Func<IJob>> GetReconfigurationSteps()
            {
                // The guest info service is started first, while the SVM is still running and
                // reachable over SSH, because the next step turns the SVM off.
                if (networkSettings.BindingInterfacesIsRequired)
                {
                    yield return () => GuestInfoStart(sshClientFactory, remotePortChecker, svmVirtualMachine, klConfigPassword, logger);
                }

                yield return () => TaskJob.StartNew("Turn off SVM", (progressToken, cancellationToken) =>
                    svmVirtualMachine.ChangeState(VirtualMachineRequest.TurnOff)
                        .SendProgressTo(progressToken)
                        .HandleCancellationRequestFrom(cancellationToken)
                        .WaitCompletion()
                        .LogAndThrowIfFailed(logger), logger);

                // Existing adapters are removed while the VM is off, so the new list below
                // replaces the old one rather than adding to it.
                yield return () => svmVirtualMachine.NetworkAdaptersManager.ClearAdapters();

                // The source of the new adapters depends on the manager type: Nutanix reads
                // NetworkListSettings, OpenStack reads OpenStackPortsSettings, and every other
                // manager gets the SvmNetworkAdaptersSettings list read above.
                if (svmVirtualMachine.NetworkAdaptersManager is NutanixNetworkAdaptersManager nutanixNetworkAdaptersManager)
                {
                    yield return () => nutanixNetworkAdaptersManager.SetAdaptersWithSettings(configurationSettings.GetSettings<NetworkListSettings>());
                }
                else if (svmVirtualMachine.NetworkAdaptersManager is OpenStackNetworkAdaptersManager openStackNetworkAdaptersManager)
                {
                    yield return () => openStackNetworkAdaptersManager.SetAdaptersWithSettings(configurationSettings.GetSettings<OpenStackPortsSettings>());
                }
                else
                {
                    yield return () => svmVirtualMachine.NetworkAdaptersManager.SetAdapters(modifiedSvmNetworkAdaptersList);
                }

                // need to restart SVM after networks re-creation before configuration to correct macaddress generation
                yield return () => TaskJob.StartNew("Start SVM", (progressToken, cancellationToken) =>
                    svmVirtualMachine.ChangeState(VirtualMachineRequest.TurnOn)
                        .SendProgressTo(progressToken)
                        .HandleCancellationRequestFrom(cancellationToken)
                        .WaitCompletion()
                        .LogAndThrowIfFailed(logger), logger);

                if (networkSettings.BindingInterfacesIsRequired)
                {
                    // Runs after TurnOn so the MAC addresses of the re-created adapters can be
                    // read. The as-cast passes null when the SVM is not a VirtualMachine.
                    yield return () => MacaddressDataToGuestInfo(configurationSettings, svmVirtualMachine as VirtualMachine, logger);
                }
            }
        }

        /// <summary>
        /// Adds MAC addresses to the network list, builds interface-binding shell commands from it
        /// and writes them to numbered guestinfo keys. For example, two bind commands become cmd0
        /// and cmd1, and cmd2 holds "vmware_guestinfo stop". Any exception is only logged as a
        /// warning, so this job does not fail the queue.
        /// </summary>
        private static IJob MacaddressDataToGuestInfo(
                ISettingsProvider svmSettings,
                VirtualMachine vmwareSvm,
                IComponentLogger logger)
        {

            return TaskJob.StartNew("Bind interfaces to macaddress", (progressToken, cancellationToken) =>
            {
                try
                {
                    var networkSettings = svmSettings.GetSettings<NetworkListSettings>();

                    // This call comes before the bind commands are built from the same
                    // networkSettings.
                    ConfigureVirtualMachineHelper.UpdateNetworkListWithMacAddress(vmwareSvm, networkSettings, logger);

                    // generate bind commands.
                    var bindCommands = NetworkCommandsBuilder.BuildBindInterfaceCommands(networkSettings, logger);
                    // The closure increments this counter once per bind command, so afterwards it
                    // equals their count and gives the stop command the next free key.
                    int index = 0;
                    List<Tuple<string, string>> commandListForGuest = new List<Tuple<string, string>>();
                    bindCommands.ForEach(command =>
                    {
                        commandListForGuest.Add(Tuple.Create($"guestinfo.klconfig.cmd{index}", command.ShellCommand));
                        index++;
                    });
                    // set up close channel command
                    commandListForGuest.Add(Tuple.Create($"guestinfo.klconfig.cmd{index}", "vmware_guestinfo stop"));

                    // write commands to guestinfo
                    commandListForGuest.ForEach(x =>
                    {
                        // Writes run one at a time and each is awaited. A failed write throws to
                        // the catch below, so later keys, including the stop command, are not
                        // written.
                        vmwareSvm
                            .WriteToGuestInfo(x.Item1, x.Item2)
                            .SendProgressTo(progressToken)
                            .HandleCancellationRequestFrom(cancellationToken)
                            .WaitCompletion()
                            .LogAndThrowIfFailed(logger);
                    });
                }
                catch (Exception e)
                {
                    // Failures are downgraded to a warning, so the surrounding job still
                    // completes.
                    logger.Warn(e, "MacaddressDataToGuestInfo failed.");
                }
            });
        }

        /// <summary>
        /// Picks the SVM address the same way as ApplySettingsToRunningSvm, then runs
        /// VmWareGuestInfoStart over SSH. Every failure, including an unreachable SVM, is caught
        /// and logged as a warning instead of failing the job.
        /// </summary>
        private static IJob GuestInfoStart(
                ISshClientFactory sshClientFactory,
                IRemotePortChecker remotePortChecker,
                IVirtualMachine svmVirtualMachine,
                string klConfigPassword,
                IComponentLogger logger)
        {

            return TaskJob.StartNew("Start guest info service", (progressToken, cancellationToken) =>
            {
                try
                {
                    var svmIP = svmVirtualMachine.IPs.ToArray();
                    logger.Trace($"Detected IP addresses: '{svmIP.JoinToSemicolonSeparatedString()}'");
                    HostAddress[] reachableHostAddresses = svmIP.SelectNonDefault(ip =>
                        {
                            if (!HostAddress.TryCreate(ip, out var hostAddress))
                            {
                                logger.Warn($"Cannot parse SVM IP address: {ip}");
                                return null;
                            } 
                            return hostAddress;
                        }
                    )
                        .Where(x => remotePortChecker.IsPortOpened(new ExplicitServiceAddress(x, ServicePort.SshPort)))
                        .ToArray();
                    logger.Trace($"Reachable IP addresses: '{reachableHostAddresses.Select(x => x.ToString()).JoinToSemicolonSeparatedString()}'");

                    var svmIp = reachableHostAddresses.FirstOrDefault();
                    if (svmIp == null)
                    {
                        // Unlike in ApplySettingsToRunningSvm, this exception is caught below and
                        // only produces a warning.
                        throw new DiagnosticsException(ProblemCodes.DoesNotHaveIP);
                    }

                    using (ISshClient sshClient = sshClientFactory
                        .GetConnected(svmIp.AsString, new Maybe<ServicePort>(), "klconfig", klConfigPassword, useSudoAsPrivilegedExecutor: true,
                            originalAddress: svmIp.AsString, checkKeyFingerprint: false, logger: logger))
                    {
                        // The using block closes the SSH session as soon as Process returns.
                        new VmWareGuestInfoStart(logger).Process(sshClient);
                    }
                }
                catch (Exception e)
                {
                    logger.Warn(e, "GuestInfoStart failed.");
                }
            });
        }

        /// <summary>
        /// Requests TurnOn, reports progress and honours cancellation while waiting; a failed state
        /// change is logged and rethrown, which fails the job.
        /// </summary>
        internal static IJob GetTurnOnSvmJob(IVirtualMachine svmVirtualMachine, IComponentLogger logger)
        {
            return TaskJob.StartNew("Start SVM", (progressToken, cancellationToken) =>
                svmVirtualMachine.ChangeState(VirtualMachineRequest.TurnOn)
                    .SendProgressTo(progressToken)
                    .HandleCancellationRequestFrom(cancellationToken)
                    .WaitCompletion()
                    .LogAndThrowIfFailed(logger));
        }
    }
}
