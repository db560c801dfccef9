/*
 * Wraps one Virtuozzo virtual machine behind the VirtualMachineBase contract. Its state, guest IPs
 * and guest-tools status come from the VMS API on every read, while network adapters go through a
 * cached value. State changes and deletion are sent as API calls and returned as jobs built by
 * AsJob. Before reading IPs or guest-tools status, the VM asks the API to refresh its status at
 * most once per three seconds, and waits for that job to finish. Every API call blocks on its
 * async result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Common.Extensions;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.Virtuozzo.Extensions;
using Daldario.Viis.Hypervisors.Virtuozzo.Models;

namespace Daldario.Viis.Hypervisors.Virtuozzo
{
    public sealed class VmsVirtualMachine : VirtualMachineBase<VmsVirtualMachine>
    {
        private readonly VmsApiClient _vmsClient;
        private readonly VmsHost _node;
        private readonly IComponentLogger _logger;
        private readonly InvalidatableCachedValue<IEnumerable<INetworkAdapter>> _cachedNetworkAdapters;
        /// <summary>
        /// Minimum gap between forced status refreshes; reads within it use whatever status the API
        /// last reported.
        /// </summary>
        private static readonly TimeSpan ForceRefreshInterval = TimeSpan.FromSeconds(3);
        /// <summary>
        /// MinValue makes the first refresh check always go through.
        /// </summary>
        private DateTime _lastRefreshTime = DateTime.MinValue;

        public VmsVirtualMachine(VmsApiClient vmsClient, VmsHost node, VmInfoDto vmInfoDto, IComponentLogger componentLogger)
            : base(vm =>
            {
                // The base class receives a version resolver. If the description matches
                // SvmTitleRegex, its "version" group is parsed as a Version; otherwise the result
                // is an empty Maybe.
                Match match = KvmDeploymentConstants.SvmTitleRegex.Match(vm.Description);
                if (!match.Success)
                {
                    return new Maybe<Version>();
                }
                return Version.Parse(match.GetValueOfGroup("version"));
            })
        {
            _vmsClient = vmsClient;
            _node = node;
            _logger = componentLogger.CreateChildLogger(typeof(VmsVirtualMachine));
            VmId = vmInfoDto.VmId;
            // Guid.Parse throws when the API's uuid is not a GUID, so construction fails at this
            // point.
            Uuid = Guid.Parse(vmInfoDto.Uuid);
            Name = vmInfoDto.Name;
            Description = vmInfoDto.Description;
            NetworkAdaptersManager = new VmsNetworkAdaptersManager(_vmsClient, this, _logger);
            // The adapter list is produced by GetNetworkAdapters through this cache, unlike IPs,
            // which are fetched again on every read.
            _cachedNetworkAdapters = new InvalidatableCachedValue<IEnumerable<INetworkAdapter>>(GetNetworkAdapters);
        }

        /// <summary>
        /// Id is the UUID in Guid's default hyphenated form, not the numeric VmId that the API
        /// calls use.
        /// </summary>
        public override string Id => Uuid.ToString();

        public override string Name { get; }

        /// <summary>
        /// Each read makes a fresh API call. PAUSED and SUSPENDED both map to Paused, and any
        /// unlisted or null status becomes Unknown.
        /// </summary>
        public override VirtualMachineState State =>
            RequestVmInfo().Status switch
            {
                "RUNNING" => VirtualMachineState.Running,
                "STARTING" => VirtualMachineState.SwitchingOn,
                "PAUSED" or "SUSPENDED" => VirtualMachineState.Paused,
                "STOPPED" => VirtualMachineState.Off,
                "STOPPING" => VirtualMachineState.SwitchingOff,
                _ => VirtualMachineState.Unknown,
            };

        public override IEnumerable<string> IPs
        {
            get
            {
                ForceRefreshStatusIfNeeded();

                // This getter is an iterator, so the refresh and this call run only when
                // enumeration starts, and again on every new enumeration.
                VmsNetworkAdapterDto[] vmsNetworkAdapters = _vmsClient.GetNetworkAdaptersAsync(VmId).GetResult();
                foreach (VmsNetworkAdapterDto networkAdapter in vmsNetworkAdapters)
                {
                    if (networkAdapter.GuestIpAddress != null)
                    {
                        foreach (string ipAddress in networkAdapter.GuestIpAddress)
                        {
                            // Since Virtuozzo SDK can return IP with net mask (e.g. "10.16.107.201/16") we need to remove it from the end
                            int maskIndex = ipAddress.IndexOf('/');
                            yield return maskIndex >= 0 ? ipAddress[..maskIndex] : ipAddress;
                        }
                    }
                }
            }
        }

        public override IEnumerable<INetworkAdapter> NetworkAdapters => _cachedNetworkAdapters.Value;

        public override INetworkAdaptersManager NetworkAdaptersManager { get; }

        public int VmId { get; }

        public Guid Uuid { get; }

        public string Description { get; }

        public bool GuestToolsRunning
        {
            get
            {
                ForceRefreshStatusIfNeeded();

                string status = RequestVmInfo().GuestToolsState;
                // Only INSTALLED and OUTDATED count as running tools; any other state, or null,
                // gives false.
                if (status is "INSTALLED" or "OUTDATED")
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Maps the request to a VMS operation name and sends it. Off and Reset are sent with force
        /// set, and the others without.
        /// </summary>
        public override IJob ChangeState(VirtualMachineRequest requestType)
        {
            string operation;
            bool force = false;

            switch (requestType)
            {
                case VirtualMachineRequest.On:
                    {
                        // The operation depends on the current state: Off starts the VM and Paused
                        // resumes it, so a SUSPENDED VM is also resumed. Any other state throws.
                        VirtualMachineState state = State;
                        switch (state)
                        {
                            case VirtualMachineState.Off:
                                operation = "vm_start";
                                break;
                            case VirtualMachineState.Paused:
                                operation = "vm_resume";
                                break;
                            default:
                                throw new InvalidOperationException($"VM #{VmId} can't be enabled from state '{state}'");
                        }
                    }
                    break;

                case VirtualMachineRequest.Off:
                    operation = "vm_stop";
                    force = true;
                    break;

                case VirtualMachineRequest.Reset:
                    operation = "vm_reset";
                    force = true;
                    break;

                case VirtualMachineRequest.Pause:
                    operation = "vm_pause";
                    break;

                case VirtualMachineRequest.Suspend:
                    operation = "vm_suspend";
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(requestType), requestType, null);
            }

            // The returned job tracks the API task, or is already complete when the response
            // carries no task.
            return _vmsClient.ChangeVmStateAsync(VmId, operation, force).GetResult().AsJob(_vmsClient);
        }

        public IJob Delete()
        {
            // Queues a stop-if-running job ahead of the delete. Both are given as factories, so
            // the delete request is made only when the processor invokes that lambda.
            return JobQueueProcessor.Start(new Func<IJob>[]
                {
                    () => this.EnsureIsStopped(_logger),
                    () => _vmsClient.DeleteVmAsync(VmId).GetResult().AsJob(_vmsClient)
                },
                _logger, false, null);
        }

        private void ForceRefreshStatusIfNeeded()
        {
            var now = DateTime.UtcNow;
            // With the 3 s interval, a call 2 s after the last refresh returns at once, while a
            // call 4 s after refreshes again.
            if (now - _lastRefreshTime < ForceRefreshInterval)
            {
                return;
            }

            // The timestamp is set before the call, so a refresh that fails still suppresses
            // further refreshes for the interval.
            _lastRefreshTime = now;

            // Blocks until the refresh job completes; a failed job is logged and thrown to the
            // caller of IPs or GuestToolsRunning.
            _vmsClient.ForceRefreshVmStatusAsync(VmId).GetResult().AsJob(_vmsClient).WaitCompletion().LogAndThrowIfFailed(_logger);
        }

        private VmInfoDto RequestVmInfo()
        {
            return _vmsClient.GetVirtualMachineAsync(VmId).GetResult();
        }

        private IEnumerable<INetworkAdapter> GetNetworkAdapters()
        {
            // Adapters with no virtual network are dropped, and ToArray materialises the rest
            // before any network lookups are made.
            return _vmsClient.GetNetworkAdaptersAsync(VmId).GetResult()
                .Where(x => x.VirtualNetworkId != null)
                .Select(x => new
                {
                    VirtualNetworkId = x.VirtualNetworkId!.Value,
                    x.MacAddress
                })
                .ToArray()
                .SelectNoThrow(networkAdapterInfo =>
                    {
                        // Networks are looked up on the host's cluster when the host belongs to
                        // one, and otherwise on the node itself.
                        IVirtualNetwork network = _node.ClusterId.HasValue
                            ? VmsVirtualNetwork.GetClusterNetwork(_vmsClient, _node.ClusterId.Value, networkAdapterInfo.VirtualNetworkId)
                            : VmsVirtualNetwork.GetNodeNetwork(_vmsClient, _node.Id, networkAdapterInfo.VirtualNetworkId);
                        return new NetworkAdapter(network, networkAdapterInfo.MacAddress);
                    },
                    (networkAdapterInfo, ex) => _logger.Warn(ex, $"Failed to initialize virtual network: '{networkAdapterInfo.VirtualNetworkId}'"));
        }
    }
}
