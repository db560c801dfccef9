/*
 * Sets static IP addressing on the SVM by running klconfig commands inside the guest through the
 * VMS API. Run keeps only the adapters whose addressing type is Static; if there are none, it
 * returns a CompletedJob and reads no other settings. Otherwise it builds a list of job factories:
 * wait for guest tools, one job per klconfig command (network setup, DNS, then a network service
 * restart), and finally a wait until the VM reports a configured static address. All factories
 * close over the same VM, resolved once in Run.
 */
using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Unix.Ssh.KlconfigCommands.Commands;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.Virtuozzo.Extensions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Deployment
{
    public class ConfigureSvmNetworkAddressingSettingsStep : IDeployStep
    {
        private readonly IComponentLogger _logger;
        private readonly VmsApiClient _vmsClient;
        private readonly Func<VmsVirtualMachine> _getVm;

        public ConfigureSvmNetworkAddressingSettingsStep(VmsApiClient vmsClient, Func<VmsVirtualMachine> getVm, IComponentLogger parentComponentLogger)
        {
            _vmsClient = vmsClient;
            _getVm = getVm;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }
        public string Name => "ConfigureSvmNetworkAddressingSettingsStep";

        public IJob Run(ISettingsProvider settingsProvider)
        {
            var networkListSettings = settingsProvider.GetSettings<NetworkListSettings>();
            var staticNetworkAdapters = networkListSettings.NetworkSettingsCollection
                .Where(x => x.AddressingType == NetworkAddressingType.Static)
                .ToArray();
            if (!staticNetworkAdapters.Any())
                return new CompletedJob();

            var dnsServerSettings = settingsProvider.GetSettings<DnsServerSettings>();
            var vm = _getVm.Invoke();
            // GetStaticIpConfigurationJobSequence is an iterator, so nothing in it runs here; the
            // ToArray on the next line enumerates it, which builds all klconfig commands during
            // Run, before any job starts.
            var startSvmJobSequence = GetStaticIpConfigurationJobSequence(vm, dnsServerSettings, networkListSettings, staticNetworkAdapters);
            
            return JobQueueProcessor.Start(startSvmJobSequence.ToArray(), _logger, false, Name);
        }
        /// <summary>
        /// Yields the factories in the order they are handed to JobQueueProcessor.Start: the
        /// guest-tools wait first, the klconfig commands in their built order, and the address
        /// check last.
        /// </summary>
        private IEnumerable<Func<IJob>> GetStaticIpConfigurationJobSequence(
            VmsVirtualMachine vm,
            DnsServerSettings dnsServerSettings,
            NetworkListSettings networkListSettings, 
            NetworkAdapterSettings[] staticNetworkAdapters)
        {
            // Placed first so that commands are sent to the guest only after its guest tools
            // report running.
            yield return () => WaitForGuestToolsToStart(vm);

            var klconfigCommands = BuildSvmStartupCommands(dnsServerSettings, networkListSettings, staticNetworkAdapters, _logger);
            foreach (var sshCommand in klconfigCommands)
            {
                // Since C# 5 each foreach iteration gets its own sshCommand variable, so each
                // lambda captures its own command rather than the last one.
                yield return () => ExecuteKlconfigCommand(vm, sshCommand);
            }

            // Every adapter here is Static, and .Value on its nullable StaticIpAddressSettings
            // throws InvalidOperationException if an adapter has none.
            yield return () => CreateStaticIpAddressDetectorJob(vm, staticNetworkAdapters.Select(networkSettings => networkSettings.StaticIpAddressSettings!.Value.Address));
        }
        private IJob ExecuteKlconfigCommand(VmsVirtualMachine vm, ISshCommand command)
        {
            // The built shell command is run through su as the klconfig user, with the command
            // text placed inside double quotes.
            var executeCommand = $@"su klconfig -c ""{command.ShellCommand}""";

            var resultDto = _vmsClient.ExecuteCommandAsync(vm.VmId, executeCommand).GetResult();
            return resultDto.AsJob(_vmsClient);
        }
        private IJob CreateStaticIpAddressDetectorJob(VmsVirtualMachine vm, IEnumerable<string> staticIpAddressesToDetect)
        {
            // Materialised once so that each poll of the condition checks against the same list
            // instead of re-running the Select.
            var staticIpAddressDetectionList = staticIpAddressesToDetect.ToList();
            return WaitForConditionJob.Start(
                    "Wait for static IP address detection on SVM",
                    () => vm.IPs.Intersect(staticIpAddressDetectionList).Any(),
                    () => 
                    {
                        // The error lists every configured address, joined with ", ".
                        var errorMessage = $"Configured static IP addresses '{string.Join(", ", staticIpAddressDetectionList)}' were not detected on the SVM";
                        _logger.Error(errorMessage);
                        return new DiagnosticsException(ProblemCodes.UnexpectedHypervisorFailure);
                    },
                    TimeSpan.FromMinutes(10),
                    TimeSpan.FromSeconds(5));
        }
        private static IJob WaitForGuestToolsToStart(VmsVirtualMachine vm)
        {
            // Fails with VmIsNotRunning if guest tools never report running; no timeout or poll
            // interval is passed here.
            return WaitForConditionJob.Start(
                "Wait for the guest tools to start",
                () => vm.GuestToolsRunning,
                () => new DiagnosticsException(ProblemCodes.VmIsNotRunning));
        }

        private static ISshCommand[] BuildSvmStartupCommands(
            DnsServerSettings dnsServerSettings, 
            NetworkListSettings networkListSettings, 
            NetworkAdapterSettings[] staticNetworkAdapters,
            IComponentLogger logger)
        {
            // A new NetworkListSettings with only the static adapters is built, keeping the
            // original BindingInterfacesIsRequired flag, so adapters without static addressing get
            // no network commands from this step.
            var networkCommands = NetworkCommandsBuilder.BuildNetworkCommands(new NetworkListSettings(staticNetworkAdapters, networkListSettings.BindingInterfacesIsRequired), logger);
            // DNS and the network service restart follow the network commands, so the restart runs
            // after all addressing and DNS changes.
            var allCommands = networkCommands.Concat(new ISshCommand[]
            {
                new DnsCommand(dnsServerSettings.ExtractDnsServerSearchList(), logger),
                new ManageServicesCommand(ServiceName.Network, ServiceAction.Restart, logger)
            });

            return allCommands.ToArray();
        }
        public bool TreatErrorAsWarning => false;
    }
}
