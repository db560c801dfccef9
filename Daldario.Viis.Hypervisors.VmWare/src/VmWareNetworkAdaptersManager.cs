/*
 * Changes a virtual machine's network cards through vCenter reconfiguration tasks. SetAdapters
 * turns each requested adapter into a deferred call that adds one VMXNET3 card. ClearAdapters
 * turns each card listed in the machine's ConfigInfo into a deferred removal. Both hand the list
 * of job factories to JobQueueProcessor.Start. Each factory issues one ReconfigVM_Task, blocks
 * until vCenter returns the task reference, and wraps that reference as a VmWareTask job.
 */
namespace Daldario.Viis.Hypervisors.VmWare
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Common.Extensions;

    using Core;
    using Core.Jobs;

    using Extensions;

    using Daldario.VIIS.Logging;

    using VimApi;

    public class VmWareNetworkAdaptersManager : INetworkAdaptersManager
    {
        private readonly VirtualMachine _virtualMachine;

        private readonly VCenterSession _vCenterSession;

        private readonly IComponentLogger _logger;

        public VmWareNetworkAdaptersManager(VirtualMachine virtualMachine, VCenterSession vCenterSession, IComponentLogger parentComponentLogger)
        {
            _virtualMachine = virtualMachine;
            _vCenterSession = vCenterSession;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public IJob SetAdapters(IEnumerable<INetworkAdapter> networkAdapters)
        {
            // The lambdas are not invoked here; ToReadOnlyCollection only fixes the list of
            // factories, so no reconfiguration starts before JobQueueProcessor invokes them.
            return JobQueueProcessor.Start(
                networkAdapters
                    .Select<INetworkAdapter, Func<IJob>>(
                        networkAdapter => 
                            () => AttachAdapter(networkAdapter))
                    .ToReadOnlyCollection(),
               _logger,
               false,
               "Set networks of virtual machine");
        }

        public IJob ClearAdapters()
        {
            // The cards to remove are taken from _virtualMachine.ConfigInfo. Each removal is its
            // own reconfigure task, and a machine with no ethernet cards gives an empty list of
            // factories.
            return JobQueueProcessor.Start(
                _virtualMachine
                    .ConfigInfo
                    .hardware
                    .device
                    .Where(virtualDevice => virtualDevice is VirtualEthernetCard)
                    .Cast<VirtualEthernetCard>()
                    .Select<VirtualEthernetCard, Func<IJob>>(
                    virtualEthernetCard =>
                        () =>
                            _vCenterSession
                                .Service
                                        .ReconfigVM_TaskAsync(
                                            _virtualMachine.ManagedObjectReference,
                                            CreateVirtualEthernetCardRemovalSpec(virtualEthernetCard)).GetResult()
                                .AsJob(_vCenterSession))
                            .ToReadOnlyCollection(),
                _logger,
                false,
                "Remove networks of virtual machine");
        }

        /// <summary>
        /// GetResult waits for the asynchronous call that starts the reconfiguration, not for the
        /// reconfiguration itself; the returned job tracks that.
        /// </summary>
        private IJob AttachAdapter(INetworkAdapter networkAdapter) =>
            _vCenterSession.Service.ReconfigVM_TaskAsync(
                _virtualMachine.ManagedObjectReference,
                CreateVirtualEthernetCardDeviceSpec(networkAdapter)).GetResult().AsJob(_vCenterSession);

        /// <summary>
        /// Builds a one-change spec that adds a single VMXNET3 card on the adapter's network. The
        /// card is connected now and at power-on, the guest may control the connection, and
        /// wake-on-LAN is enabled.
        /// </summary>
        private static VirtualMachineConfigSpec CreateVirtualEthernetCardDeviceSpec(INetworkAdapter forNetworkAdapter)
        {
            IVirtualNetwork network = forNetworkAdapter.AttachedNetwork;

            // Fixed key for the card being added. Every add is sent in its own spec, so this key
            // never appears twice in one reconfiguration.
            const int newVirtualDeviceKey = -100;

            const string adapterGeneratedAddressType = "generated";

            VirtualDeviceConnectInfo deviceConnectionInformation = new VirtualDeviceConnectInfo
            {
                allowGuestControl = true,
                connected = true,
                startConnected = true
            };

            // Label and summary both show the network name.
            Description virtualAdapterDescription = new Description
            {
                label = network.Name,
                summary = network.Name
            };

            VirtualVmxnet3 virtualEthernetCard = new VirtualVmxnet3
            {
                addressType = adapterGeneratedAddressType,
                backing = CreateBackingInfo(network),
                connectable = deviceConnectionInformation,
                deviceInfo = virtualAdapterDescription,
                key = newVirtualDeviceKey,
                wakeOnLanEnabled = true
            };

            // When the adapter supplies a MAC address, Apply switches the card from a
            // vCenter-generated address to that manual one; otherwise the generated type set above
            // stays.
            forNetworkAdapter.MacAddress.Apply(
                macAddress =>
                {
                    virtualEthernetCard.addressType = "manual";
                    virtualEthernetCard.macAddress = macAddress;
                });

            VirtualDeviceConfigSpec addEthernetCardSpec =
                new VirtualDeviceConfigSpec
                {
                    device = virtualEthernetCard,
                    operation = VirtualDeviceConfigSpecOperation.add,
                    operationSpecified = true
                };

            VirtualMachineConfigSpec virtualMachineConfiguration = new VirtualMachineConfigSpec
            {
                deviceChange = new[]
                { 
                    addEthernetCardSpec
                }
            };

            return virtualMachineConfiguration;
        }

        private static VirtualDeviceBackingInfo CreateBackingInfo(IVirtualNetwork network)
        {
            // Cases are tested in order and the first matching type decides the backing.
            // Distributed port groups bind by port group key and switch ID, opaque networks by ID
            // and type, and standard networks by name. Anything else throws ArgumentException
            // naming the runtime type.
            switch (network)
            {
                case DistributedPortGroupNetwork distributedPortGroupNetwork:
                    return new VirtualEthernetCardDistributedVirtualPortBackingInfo
                    {
                        port = new DistributedVirtualSwitchPortConnection
                        {
                            portgroupKey = distributedPortGroupNetwork.PortGroupKey,
                            switchUuid = distributedPortGroupNetwork.ParentSwitch.Id
                        }
                    };

                case OpaqueNetwork opaqueNetwork:
                    return new VirtualEthernetCardOpaqueNetworkBackingInfo
                    {
                        opaqueNetworkId = opaqueNetwork.OpaqueNetworkId,
                        opaqueNetworkType = opaqueNetwork.OpaqueNetworkType
                    };

                case Network standardNetwork:
                    return new VirtualEthernetCardNetworkBackingInfo
                    {
                        deviceName = standardNetwork.Name
                    };

                default:
                    throw new System.ArgumentException($"Unknown network type '{network.GetType()}'", nameof(network));
            }
        }

        /// <summary>
        /// Passes the existing device object unchanged with a remove operation, one card per spec,
        /// mirroring the add path.
        /// </summary>
        private static VirtualMachineConfigSpec CreateVirtualEthernetCardRemovalSpec(VirtualDevice virtualEthernetCard)
        {
            VirtualDeviceConfigSpec removeEthernetCardSpec =
                new VirtualDeviceConfigSpec
                {
                    device = virtualEthernetCard,
                    operation = VirtualDeviceConfigSpecOperation.remove,
                    operationSpecified = true
                };

            VirtualMachineConfigSpec virtualMachineConfiguration = new VirtualMachineConfigSpec
            {
                deviceChange = new[]
                {
                    removeEthernetCardSpec
                }
            };

            return virtualMachineConfiguration;
        }
    }
}
