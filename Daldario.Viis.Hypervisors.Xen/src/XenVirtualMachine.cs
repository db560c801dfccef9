/*
 * Adapts a XenAPI VM reference to the common virtual-machine model. Identity, name, power state,
 * IPs and network adapters are read live from XenAPI on every access through the stored session,
 * so nothing is cached. ChangeState routes a request to a start, stop or reboot helper. Each
 * helper checks the current power state and either returns an already completed job or hands a
 * XenAPI async call to SwitchPowerState. SwitchPowerState wraps the returned task in a
 * XenTaskHandler job, and the network adapter manager is built from this instance and the same
 * session.
 */
using System;
using System.Collections.Generic;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Xen.Converters;
using Daldario.Viis.Hypervisors.Xen.DeploySteps;
using Daldario.Viis.Hypervisors.Xen.Extensions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Xen
{
    public class XenVirtualMachine : VirtualMachineBase<XenVirtualMachine>
    {
        private readonly XenAPI.Session _currentSession;
        private readonly XenNetworkAdaptersManager _networkAdaptersManager;
        private readonly IComponentLogger _logger;

        public XenVirtualMachine(
            XenAPI.XenRef<XenAPI.VM> virtualMachineReference,
            XenAPI.Session currentSession,
            IComponentLogger parentComponentLogger) : base(it => it.XenReference.GetSvmVersion(it._currentSession) ?? new Maybe<Version>())
        {
            var logger = parentComponentLogger.CreateChildLogger(GetType());
            _currentSession = currentSession;
            XenReference = virtualMachineReference;
            _networkAdaptersManager = new XenNetworkAdaptersManager(this, currentSession, logger);
            _logger = logger;
        }

        /// <summary>
        /// Each read is a separate XenAPI call, so repeated access costs a round trip every time.
        /// </summary>
        public override string Id => XenAPI.VM.get_uuid(_currentSession, XenReference);

        public override string Name => XenAPI.VM.get_name_label(_currentSession, XenReference);

        /// <summary>
        /// The state is converted from the live power state on each access.
        /// </summary>
        public override VirtualMachineState State => VirtualMachineStateConverter.ConvertState(CurrentPowerState);

        public override IJob ChangeState(VirtualMachineRequest requestType)
        {
            switch (requestType)
            {
                case VirtualMachineRequest.TurnOn:
                    return StartVirtualMachine();
                case VirtualMachineRequest.TurnOff:
                    return StopVirtualMachine();
                case VirtualMachineRequest.Reboot:
                    return RebootVirtualMachine();
                default:
                    // Any request other than TurnOn, TurnOff or Reboot is rejected.
                    throw new NotSupportedException();
            }
        }

        public override IEnumerable<string> IPs => XenReference.GetIpAddresses(_currentSession, _logger);

        public override IEnumerable<INetworkAdapter> NetworkAdapters
        {
            get
            {
                // Each VIF reference is first fetched as a record, then wrapped with its network
                // and MAC address. Failures in either step are logged, by reference or by VIF
                // uuid.
                return XenAPI.VM.get_VIFs(_currentSession, XenReference)
                    .SelectNoThrow(RetrieveXenVirtualNetworkInterface,
                        (reference, ex) => _logger.Warn(ex, $"Failed to get network interface {reference.opaque_ref}"))
                    .SelectNoThrow(virtualNetworkInterface => new NetworkAdapter(
                            new XenNetwork(virtualNetworkInterface.network, _currentSession),
                            virtualNetworkInterface.MAC),
                        (virtualNetworkInterface, ex) => _logger.Warn(ex, $"Failed to initialize network adapter {virtualNetworkInterface.uuid}"))
                    .ToReadOnlyCollection();
            }
        }

        public override INetworkAdaptersManager NetworkAdaptersManager => _networkAdaptersManager;

        public XenAPI.XenRef<XenAPI.VM> XenReference { get; }

        private IJob RebootVirtualMachine()
        {
            // Only a running machine can be rebooted; every other state throws before any XenAPI
            // call.
            if (CurrentPowerState != XenAPI.vm_power_state.Running)
            {
                throw new InvalidOperationException("Virtual machine should be running in order to process reboot request");
            }

            // A clean reboot goes through the guest rather than forcing a reset.
            return SwitchPowerState(() => XenAPI.VM.async_clean_reboot(_currentSession, XenReference));
        }

        private IJob StartVirtualMachine()
        {
            // The power state is queried once here; the default branch's message queries it again.
            switch (CurrentPowerState)
            {
                case XenAPI.vm_power_state.Running:
                    // A machine that is already running needs no action, so an already finished
                    // job is returned.
                    return new CompletedJob();
                case XenAPI.vm_power_state.Halted:
                    // A halted machine starts unpaused with force set to true, and a suspended one
                    // is resumed the same way below.
                    return SwitchPowerState(() => XenAPI.VM.async_start(_currentSession, XenReference, start_paused: false, force: true));
                case XenAPI.vm_power_state.Paused:
                    return SwitchPowerState(() => XenAPI.VM.async_unpause(_currentSession, XenReference));
                case XenAPI.vm_power_state.Suspended:
                    return SwitchPowerState(() => XenAPI.VM.async_resume(_currentSession, XenReference, start_paused: false, force: true));
                default:
                    throw new InvalidOperationException($"Virtual machine state {CurrentPowerState} is invalid in order to process start request");
            }
        }

        private IJob StopVirtualMachine()
        {
            // Only Halted and Running are handled; Paused, Suspended and any other state throw.
            switch (CurrentPowerState)
            {
                case XenAPI.vm_power_state.Halted:
                    return new CompletedJob();
                case XenAPI.vm_power_state.Running:
                    // A clean shutdown asks the guest to power off rather than cutting power.
                    return SwitchPowerState(() => XenAPI.VM.async_clean_shutdown(_currentSession, XenReference));
                default:
                    throw new InvalidOperationException($"Virtual machine state {CurrentPowerState} is invalid in order to process stop request");
            }
        }

        private IJob SwitchPowerState(Func<XenAPI.XenRef<XenAPI.Task>> switchTask)
        {
            try
            {
                // The job is returned as soon as the async task is created; completion is left to
                // the caller through the handler.
                return new XenTaskHandler(switchTask(), _currentSession);
            }
            catch (XenAPI.Failure failure)
            {
                _logger.Error(failure.ToString());
                // XenAPI failures become a DiagnosticsException with the ResourceUnavailable code,
                // keeping the failure as its cause.
                throw new DiagnosticsException(ProblemCodes.ResourceUnavailable, failure);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                // Other exceptions are logged and rethrown with their original stack.
                throw;
            }
        }

        /// <summary>
        /// No cached value: every use issues a new get_power_state call.
        /// </summary>
        private XenAPI.vm_power_state CurrentPowerState => XenAPI.VM.get_power_state(_currentSession, XenReference);

        private XenAPI.VIF RetrieveXenVirtualNetworkInterface(XenAPI.XenRef<XenAPI.VIF> virtualNetworkInterfaceReference)
            => XenAPI.VIF.get_record(_currentSession, virtualNetworkInterfaceReference);
    }
}
