/*
 * Pushes static network addressing into an SVM through startup parameters and checks that it took
 * effect. Run picks the adapters marked static and returns a completed job when there are none.
 * Otherwise it builds one startup command from their network settings, DNS and a restricted-shell
 * restart. A queue of job factories then stores the parameters, starts the VM, waits until one of
 * the static addresses appears, optionally stops the VM and removes the parameters again. This
 * queue is wrapped in a revertable job paired with a power-off job. Derived classes decide how the
 * parameters are stored and removed, and the artefact type links those two calls.
 */
using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Unix.Ssh.KlconfigCommands.Commands;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.SvmStartupCommands;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Deployment.DeploymentSteps
{
    /// <summary>
    /// Base step for configuring CR's addressed settings via startup parameters mechanism.
    /// </summary>
    public abstract class ConfigureSvmNetworkAddressingViaStartupParametersStepBase<TSvmStartupCustomizationArtefact> : IDeployStep
        where TSvmStartupCustomizationArtefact : class
    {
        /// <summary>
        /// The getter is invoked anew each time a VM is needed: once for the power-off pairing,
        /// once for the queue and once for the detection job.
        /// </summary>
        private readonly Func<IVirtualMachine> _getPoweredOffVirtualMachine;
        /// <summary>
        /// When true, the parameters are removed while the VM is still running; when false, the VM
        /// is stopped before the removal.
        /// </summary>
        private readonly bool _removeStartupSettingsWhileSvmIsHot;

        protected IComponentLogger Logger { get; }

        protected ConfigureSvmNetworkAddressingViaStartupParametersStepBase(Func<IVirtualMachine> getPoweredOffVirtualMachine,
                                                                            bool removeStartupSettingsWhileSvmIsHot,
                                                                            IComponentLogger parentComponentLogger)
        {
            _getPoweredOffVirtualMachine = getPoweredOffVirtualMachine;
            _removeStartupSettingsWhileSvmIsHot = removeStartupSettingsWhileSvmIsHot;
            // The child logger is created from the runtime type, so each derived step logs under
            // its own type.
            Logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public string Name => "Configure network addressing settings via startup parameters";

        public IJob Run(ISettingsProvider settingsProvider)
        {
            var networkListSettings = settingsProvider.GetSettings<NetworkListSettings>();
            var staticNetworkAdapters = networkListSettings.NetworkSettingsCollection
                .Where(x => x.AddressingType == NetworkAddressingType.Static)
                .ToArray();

            // No static adapters means there is nothing to push, so the VM state is not touched at
            // all.
            if (!staticNetworkAdapters.Any())
            {
                return new CompletedJob();
            }

            return StartStaticIpConfigurationJobSequence(settingsProvider.GetSettings<DnsServerSettings>(), networkListSettings, staticNetworkAdapters);
        }

        private IJob StartStaticIpConfigurationJobSequence(DnsServerSettings dnsServerSettings,
                                                           NetworkListSettings networkListSettings,
                                                           NetworkAdapterSettings[] staticNetworkAdapters)
        {
            /* There are no operations that are started in parallel in the current code.
             * Multiple logging lines come from different processes: Powering off, executing the 'Startup parameters' command, ...
             * For a clearer and more linear logs we do not use async code here */
            var staticIpAddressConfigurationStartupString = BuildSvmStartupCommand(dnsServerSettings, networkListSettings, staticNetworkAdapters, Logger);
            // The selection is lazy, so each adapter's static address is read only when the
            // detection job materializes the list.
            var staticIpAddressesStringCollection = staticNetworkAdapters.Select(networkSettings => networkSettings.StaticIpAddressSettings.Value.Address);
            // The detection job is kept behind a factory, so the wait job is created only when the
            // factory is called, not here.
            Func<IJob> staticIpAddressDetection = () => CreateStaticIpAddressDetectorJob(staticIpAddressesStringCollection);

            // The power-off factory is built with a VM fetched right now, not at the moment the
            // factory later runs.
            return RevertableJob.StartNew(CreateStaticIpAddressConfigurationJobSequence(staticIpAddressConfigurationStartupString, staticIpAddressDetection),
                                          PowerOffSvmJob(_getPoweredOffVirtualMachine.Invoke()),
                                          Actions.DoNothing);
        }

        private IStartableJob CreateStaticIpAddressConfigurationJobSequence(SvmStartupCommand staticIpAddressConfigurationStartupCommand, Func<IJob> waitForStaticIpAddressDetection)
        {
            var svm = _getPoweredOffVirtualMachine.Invoke();

            Func<IJob> startSvm = () => svm.ChangeState(VirtualMachineRequest.Start);
            Func<IJob> stopSvm = () => svm.ChangeState(VirtualMachineRequest.Stop);

            TaskJob<TSvmStartupCustomizationArtefact>? addSvmStartupParametersJob = null;
            // Invoking this factory also stores the created job in addSvmStartupParametersJob,
            // which the removal factory reads to get the artefact.
            Func<IJob> addSvmStartupParametersJobSequence = () => AddParametersForStaticIpAddressConfigurationRequest(staticIpAddressConfigurationStartupCommand)
                .StoreJobReferenceIn(out addSvmStartupParametersJob);

            // This depends on the add factory having run earlier in the same queue; the add job's
            // Result is cast back to the artefact type.
            Func<IJob> removeSvmStartupParametersJobSequence = () => RemoveParametersForStaticIpAddressConfigurationRequest((TSvmStartupCustomizationArtefact)addSvmStartupParametersJob!.Result);

            // Queue order is: add parameters, start, wait for an address, then a no-op or a stop
            // depending on the flag, then remove parameters. For example, with the flag false the
            // order is add, start, wait, stop, remove.
            return new JobQueueProcessor(new Func<IJob>[] { addSvmStartupParametersJobSequence, startSvm, waitForStaticIpAddressDetection }.Append(_removeStartupSettingsWhileSvmIsHot
                ? () => new CompletedJob()
                : stopSvm)
                .Append(removeSvmStartupParametersJobSequence).ToReadOnlyCollection(),
                Logger);
        }

        private IJob CreateStaticIpAddressDetectorJob(IEnumerable<string> staticIpAddressesToDetect)
        {
            var svm = _getPoweredOffVirtualMachine.Invoke();
            // The addresses are copied to a list, so every check of the condition compares against
            // the same fixed set.
            var staticIpAddressDetectionList = staticIpAddressesToDetect.ToList();
            return WaitForConditionJob.Start("Wait for static IP address detection on SVM",
                () => svm.IPs.Intersect(staticIpAddressDetectionList).Any(),
                () =>
                {
                    var error = $"Configured static IP addresses '{string.Join(", ", staticIpAddressDetectionList)}' were not detected on the SVM";
                    Logger.Error(error);

                    // The addresses are logged first, because the returned diagnostics exception
                    // carries only the problem code.
                    return new DiagnosticsException(ProblemCodes.ConfiguredIpAddressNotDetected);
                });
        }

        private static Func<IStartableJob> PowerOffSvmJob(IVirtualMachine svm)
        {
            Func<IJob> stopSvm = () => svm.ChangeState(VirtualMachineRequest.Stop);
            // The stopped check runs inside the task, so an already stopped VM is left alone;
            // otherwise the task waits synchronously for the stop to finish.
            return () => TaskJob.CreateNew("Powering off SVM in case it is running", (progressToken, cancellationToken) =>
            {
                if (!svm.IsStopped())
                {
                    stopSvm().WaitCompletion();
                }
            });
        }

        private static SvmStartupCommand BuildSvmStartupCommand(DnsServerSettings dnsServerSettings,
                                                                NetworkListSettings networkListSettings,
                                                                NetworkAdapterSettings[] staticNetworkAdapters,
                                                                IComponentLogger logger)
        {
            // The network commands are built from a settings copy that holds only the static
            // adapters and keeps the binding-interfaces flag from the full list.
            var networkCommands = NetworkCommandsBuilder.BuildNetworkCommands(new NetworkListSettings(staticNetworkAdapters,
                                                                                                      networkListSettings.BindingInterfacesIsRequired),
                                                                              logger);
            // These come after the network commands, so the startup command sets DNS and restarts
            // the restricted shell last.
            var additionalCommands = new ISshCommand[]
            {
                new DnsCommand(dnsServerSettings.ExtractDnsServerSearchList(), logger),
                new ManageServicesCommand(ServiceName.RestrictedShell, ServiceAction.Restart, logger)
            };
            return SvmStartupCommandStringBuilder.Build(networkCommands.Concat(additionalCommands));
        }

        /// <summary>
        /// Failures of this step are reported as errors, not as warnings.
        /// </summary>
        public bool TreatErrorAsWarning => false;

        /// <summary>
        /// Adds parameters for startup parameters static IP address configuration request on the CR via respective storage mechanism.
        /// </summary>
        /// <param name="staticIpAddressConfigurationStartupCommand">Startup parameters that are related to static IP address configuration</param>
        /// <returns>Job that adds parameters for startup parameters static IP address configuration request on the CR</returns>
        protected abstract TaskJob<TSvmStartupCustomizationArtefact> AddParametersForStaticIpAddressConfigurationRequest(SvmStartupCommand staticIpAddressConfigurationStartupCommand);

        /// <summary>
        /// Removes parameters for startup parameters static IP address configuration request on the CR via respective storage mechanism.
        /// </summary>
        /// <param name="svmStartupCustomizationArtefact">Startup customization artefact, which was received during creation step of the startup parameters static IP address configuration.</param>
        /// <returns>Job that removes parameters for startup parameters static IP address configuration request on the CR</returns>
        protected abstract IJob RemoveParametersForStaticIpAddressConfigurationRequest(TSvmStartupCustomizationArtefact svmStartupCustomizationArtefact);
    }
}
