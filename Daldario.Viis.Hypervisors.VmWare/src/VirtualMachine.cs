/*
 * Wraps one vCenter virtual machine, identified by its managed object reference. It reads the
 * name, power state, configuration and guest IPv4 addresses through property queries on the
 * session, and it issues power-on, suspend, shutdown and guest-info reconfiguration tasks. Most
 * queries and state-change requests run under a private lock. Network adapters come from the
 * configuration's virtual ethernet cards, which are matched against the host's regular networks or
 * distributed port groups, and the results are cached until the invalidation interval expires.
 * Shutdown tries a guest shutdown, falls back to a hard power-off when tools are unavailable, and
 * then polls State until it reads Off.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.VmWare.Extensions;
using Daldario.VIIS.Logging;
using VimApi;

namespace Daldario.Viis.Hypervisors.VmWare
{
    public class VirtualMachine: VirtualMachineBase<VirtualMachine>
    {
        /// <summary>
        /// The base receives a function that returns svmVersion for any instance passed to it.
        /// </summary>
        public VirtualMachine(VCenterSession session,
                              Host host,
                              ManagedObjectReference virtualMachineReference,
                              Maybe<Version> svmVersion,
                              IComponentLogger parentComponentLogger):
            base(virtualMachine => svmVersion)
        {
            var logger = parentComponentLogger.CreateChildLogger(GetType());

            Session = session;
            // The manager receives this while ManagedObjectReference and Host are still
            // unassigned, so it cannot read them during its own construction.
            _networkAdaptersManager = new VmWareNetworkAdaptersManager(this, Session, logger);
            ManagedObjectReference = virtualMachineReference;
            Host = host;

            // For each ethernet card with a standard network backing, the network's name is
            // queried and matched against the host's regular networks by ordinal, case-sensitive
            // comparison. SingleOrDefault throws if two host networks share that name. The
            // collection is rebuilt only when the cache is invalidated, so each rebuild runs one
            // ConfigInfo query plus one name query per card.
            _cachedRegularNetworkAdapters =
                new InvalidatableCachedValue<ReadOnlyCollection<NetworkAdapter>>(() =>
                    ConfigInfo.GetVirtualEthernetCards()
                              .SelectNonDefault(virtualEthernetCard =>
                                  new Maybe<VirtualEthernetCardNetworkBackingInfo>(virtualEthernetCard.backing as VirtualEthernetCardNetworkBackingInfo)
                                      .Apply(cardBackingInfo => cardBackingInfo.network)
                                      .Apply(networkReference =>
                                      {
                                          var networkName = networkReference.GetPropertyValue<string>(VmWareObjectType.Network, "name", Session);

                                          return Host.GetRegularNetworks()
                                                     .SingleOrDefault(network => network.Name.Equals(networkName));
                                      })
                                      .Apply(attachedNetwork =>
                                          new NetworkAdapter(attachedNetwork, virtualEthernetCard.macAddress)))
                              .ToReadOnlyCollection(),
                             VmWareQueryParameters.ResultInvalidationInterval);

            // This does the same for cards backed by a distributed virtual port, matching the
            // port's portgroupKey against the host's distributed port group networks.
            // SingleOrDefault throws on duplicate keys.
            _cachedDistributedPortAdapters =
                new InvalidatableCachedValue<ReadOnlyCollection<NetworkAdapter>>(() =>
                    ConfigInfo.GetVirtualEthernetCards()
                              .SelectNonDefault(virtualEthernetCard =>
                                new Maybe<VirtualEthernetCardDistributedVirtualPortBackingInfo>(virtualEthernetCard.backing as VirtualEthernetCardDistributedVirtualPortBackingInfo)
                                    .Apply(backingInfo => backingInfo.port.portgroupKey)
                                    .Apply(adapterPortGroupKey =>
                                        Host.GetDistributedPortGroupNetworks()
                                            .SingleOrDefault(distributedPortGroupNetwork => distributedPortGroupNetwork.PortGroupKey.Equals(adapterPortGroupKey)))
                                    .Apply(attachedDistributedPortGroupNetwork =>
                                        new NetworkAdapter(attachedDistributedPortGroupNetwork, virtualEthernetCard.macAddress)))
                              .ToReadOnlyCollection(),
                                VmWareQueryParameters.ResultInvalidationInterval);
            // The logger is assigned last, but the cache delegates do not use it, and they only
            // run when their Value is read.
            _logger = logger;
        }

        public override string Id => ManagedObjectReference.Value;

        public VCenterSession Session { get; }

        public override string Name
        {
            get
            {
                // The name is cached through CachedValueContext in _name, so the locked query runs
                // only when the context asks for a fresh value. Single throws unless exactly one
                // name comes back.
                return CachedValueContext.GetValue(ref _name, () =>
                {
                    lock (_lock)
                        return QueryBuilder.StartFromRootObject(ManagedObjectReference)
                                           .SelectPropertyValues(VmWareObjectType.VirtualMachine, "name")
                                           .PerformQueryOn(Session)
                                           .GetPropertyValues<string>("name")
                                           .Single();
                });
            }
        }

        public override VirtualMachineState State
        {
            get
            {
                // Unlike Name, the power state is queried on every read, and only the first
                // returned object content is used.
                lock (_lock)
                    return QueryBuilder.StartFromRootObject(ManagedObjectReference)
                                       .SelectPropertyValues(VmWareObjectType.VirtualMachine, "runtime")
                                       .PerformQueryOn(Session)
                                       .Select(objectContent => objectContent.GetPropertyValue<VirtualMachineRuntimeInfo>("runtime"))
                                       .First()
                                       .powerState
                                        switch
                                        {
                                            // Any power state other than these three, including an
                                            // unrecognised value, maps to Unknown.
                                            VirtualMachinePowerState.poweredOff => VirtualMachineState.Off,
                                            VirtualMachinePowerState.poweredOn => VirtualMachineState.On,
                                            VirtualMachinePowerState.suspended => VirtualMachineState.Suspend,
                                            _ => VirtualMachineState.Unknown
                                        };
            }
        }

        /// <summary>
        /// StartUp and Suspend submit the task under the lock and return it wrapped as a job
        /// tracked through Session. GetResult blocks until the task reference arrives, not until
        /// the VM changes state. ShutDown returns a separate job, and any other request type throws
        /// InvalidOperationException.
        /// </summary>
        public override IJob ChangeState(VirtualMachineRequest requestType)
        {
            lock (_lock)
            {
                var port = Session.Service;

                _logger.Debug($"Change virtual machine state request of type {requestType} has been received");

                return requestType switch
                       {
                           VirtualMachineRequest.StartUp => port.PowerOnVM_TaskAsync(ManagedObjectReference, Host.ManagedObjectReference)
                                                            .GetResult()
                                                            .AsJob(Session),
                           VirtualMachineRequest.ShutDown => PerformShutdown(),
                           VirtualMachineRequest.Suspend => port.SuspendVM_TaskAsync(ManagedObjectReference).GetResult().AsJob(Session),
                           _ => throw new InvalidOperationException("Unsupported virtual machine request type:" + requestType)
                       };
            }
        }

        public override IEnumerable<string> IPs
        {
            get
            {
                lock (_lock)
                {
                    var currentVmState = State;

                    // If the VM is not On, nothing is queried and an empty sequence is returned
                    // after logging the state.
                    if (State != VirtualMachineState.On)
                    {
                        _logger.Info("Virtual machine is not running. " + $"Current state is {currentVmState}");

                        return Enumerable.Empty<string>();
                    }

                    // ToArray materialises the addresses while the lock is held, so enumerating
                    // the result later triggers no further queries.
                    return QueryBuilder.StartFromRootObject(ManagedObjectReference)
                                       .SelectPropertyValues(VmWareObjectType.VirtualMachine, "guest")
                                       .PerformQueryOn(Session)
                                       .Select(objectContent => objectContent.GetPropertyValue<GuestInfo>("guest"))
                                       .SelectMany(GetIpAddresses)
                                       .ToArray();
                }
            }
        }

        /// <summary>
        /// Regular-network adapters come first, then distributed-port adapters, and each may be
        /// stale by up to the invalidation interval.
        /// </summary>
        public override IEnumerable<INetworkAdapter> NetworkAdapters =>
            _cachedRegularNetworkAdapters.Value
                                         .Cast<INetworkAdapter>()
                                         .Concat(_cachedDistributedPortAdapters.Value);

        public override INetworkAdaptersManager NetworkAdaptersManager => _networkAdaptersManager;

        public ManagedObjectReference ManagedObjectReference { get; }

        public Host Host { get; }

        public VirtualMachineConfigInfo ConfigInfo
        {
            get
            {
                lock (_lock)
                {
                    // Single throws unless the query returns exactly one object. The optional
                    // getter can yield null when the VM has no config property, and the check
                    // below turns that into an error that names the VM's Id.
                    var configInfo = QueryBuilder.StartFromRootObject(ManagedObjectReference)
                                                 .SelectPropertyValues(VmWareObjectType.VirtualMachine, "config")
                                                 .PerformQueryOn(Session)
                                                 .Single()
                                                 .GetOptionalPropertyValue<VirtualMachineConfigInfo>("config");

                    if (configInfo == null)
                        throw new InvalidOperationException("Failed to get 'config' property for virtual machine " + Id);

                    return configInfo;
                }
            }
        }

        /// <summary>
        /// This submits a reconfigure task that adds or overwrites one extraConfig entry through
        /// the host's session, without taking the lock. The job completes when vCenter finishes the
        /// task.
        /// </summary>
        public IJob WriteToGuestInfo(string key, string value)
        {
            var port = Host.Session.Service;

            return port.ReconfigVM_TaskAsync(ManagedObjectReference,
                new VirtualMachineConfigSpec
                {
                    extraConfig = new OptionValue[]
                    {
                        new OptionValue
                        {
                            key = key,
                            value = value
                        }
                    }
                })
                .GetResult()
                .AsJob(Host.Session);
        }

        private IJob PerformShutdown()
        {
            return TaskJob.StartNew("Shutdown virtual machine", (progressToken, cancellationToken) =>
            {
                // If the VM is already off, the job completes at once, without calling the guest
                // or waiting.
                if (State == VirtualMachineState.Off)
                    return;

                try
                {
                    // ShutdownGuest only asks the guest operating system to shut down and returns
                    // before power-off, which is why the wait below is needed.
                    Session.Service
                        .ShutdownGuestAsync(ManagedObjectReference)
                        .GetResult();
                }
                catch (FaultException<ToolsUnavailable> e)
                {
                    _logger.Trace($"ToolsUnavailable fault, {e}");

                    // Without VMware Tools the guest cannot be asked, so the VM is powered off
                    // directly. The task is awaited, and a failure is logged and rethrown, which
                    // fails the whole job.
                    Session.Service
                        .PowerOffVM_TaskAsync(ManagedObjectReference)
                        .GetResult()
                        .AsJob(Session)
                        .WaitCompletion()
                        .LogAndThrowIfFailed(_logger);
                }

                // This polls State until it reads Off, forwarding progress and honouring
                // cancellation through the given tokens. On timeout it fails with a
                // TimeoutException, which is logged and rethrown.
                WaitForConditionJobEx.Start(
                    "Waiting for virtual machine shutdown",
                    () => State == VirtualMachineState.Off,
                    () => new TimeoutException("Timeout of VM shutdown has been reached"))
                    .SendProgressTo(progressToken, 500)
                    .HandleCancellationRequestFrom(cancellationToken, 500)
                    .WaitCompletion()
                    .LogAndThrowIfFailed(_logger);
            }, _logger);
        }

        private static IEnumerable<string> GetIpAddresses(GuestInfo guestInfo)
        {
            if (guestInfo?.net is null)
                return Enumerable.Empty<string>();

            return guestInfo.net.Where(x => x.ipAddress != null)
                                .SelectMany(x => x.ipAddress)
                                .Where(ipAddress => IPAddress.TryParse(ipAddress, out var ip) &&
                                                    ip.AddressFamily == AddressFamily.InterNetwork);
        }

        /// <summary>
        /// This lock guards the property queries and ChangeState's task submission against
        /// concurrent callers on the same instance.
        /// </summary>
        private readonly Object _lock = new Object();
        private readonly InvalidatableCachedValue<ReadOnlyCollection<NetworkAdapter>> _cachedRegularNetworkAdapters;
        private readonly InvalidatableCachedValue<ReadOnlyCollection<NetworkAdapter>> _cachedDistributedPortAdapters;
        private readonly VmWareNetworkAdaptersManager _networkAdaptersManager;
        private readonly IComponentLogger _logger;
        /// <summary>
        /// This is the backing slot that CachedValueContext fills for Name, and it is null until
        /// the first read.
        /// </summary>
        private string _name;
    }
}
