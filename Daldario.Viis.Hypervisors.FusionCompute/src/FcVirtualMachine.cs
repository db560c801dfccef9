/*
 * Represents one FusionCompute VM behind the shared VM abstraction. Identity fields and network
 * adapters are captured once in the constructor, while State and IPs each make a fresh blocking
 * API request on every read. State changes and deletion go through the API client, block for the
 * response, and are wrapped as jobs tied to that same client. The base class gets a parser that
 * pulls an SVM version out of the VM description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.FusionCompute.Extensions;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    public sealed class FcVirtualMachine : VirtualMachineBase<FcVirtualMachine>
    {
        private readonly FcApiClient _apiClient;
        private readonly IComponentLogger _logger;

        public FcVirtualMachine(FcApiClient apiClient, FcHost host, VmInfoDto vmInfoDto,
            IComponentLogger componentLogger) : base(vm =>
        {
            // A match on the SVM title regex yields the parsed "version" group; no match yields an
            // empty Maybe. Version.Parse throws if the captured text is not a valid version.
            var match = KvmDeploymentConstants.SvmTitleRegex.Match(vm.Description);
            return match.Success ? Version.Parse(match.GetValueOfGroup("version")) : new Maybe<Version>();
        })
        {
            _apiClient = apiClient;
            _logger = componentLogger.CreateChildLogger(typeof(FcVirtualMachine));
            Id = vmInfoDto.Uuid;
            Name = vmInfoDto.Name;
            Urn = vmInfoDto.Urn;
            SiteUrn = host.SiteUrn;
            Description = vmInfoDto.Description ?? string.Empty;
            // Order matters: GetNetworkAdapters calls the API with Urn and logs through _logger,
            // so both must be assigned first. Adapters are resolved once here, with one port-group
            // request per NIC.
            NetworkAdapters = GetNetworkAdapters();
            NetworkAdaptersManager = new FcNetworkAdaptersManager(_apiClient, this, _logger);
        }

        public override string Id { get; }

        public override string Name { get; }

        public override VirtualMachineState State
        {
            get
            {
                // Each read fetches the VM afresh and maps its status string; any unlisted status
                // falls to Invalid. For example, "creating" reports Off and "hibernated" reports
                // SleepingOrSaved.
                var vmInfoDto = RequestVmInfo();
                switch (vmInfoDto.Status)
                {
                    case "running":
                        return VirtualMachineState.On;
                    case "stopped":
                    case "creating":
                    case "fault-resuming":
                    case "recycling":
                        return VirtualMachineState.Off;
                    case "migrating":
                    case "pause":
                    case "hibernated":
                        return VirtualMachineState.SleepingOrSaved;
                    case "starting":
                        return VirtualMachineState.Starting;
                    case "stopping":
                    case "shutting-down":
                        return VirtualMachineState.Stopping;
                    default:
                        return VirtualMachineState.Invalid;
                }
            }
        }

        public override IEnumerable<string> IPs => RequestVmInfo().VmConfig.Nics
            .Select(x => x.Ip)
            .Where(x => x != "0.0.0.0")
            .ToArray();

        public override IEnumerable<INetworkAdapter> NetworkAdapters { get; }

        public override INetworkAdaptersManager NetworkAdaptersManager { get; }

        public VmUrn Urn { get; }

        public SiteUrn SiteUrn { get; }

        public string Description { get; }

        /// <summary>
        /// Each request blocks on the async API call, then wraps the result as a job tracked
        /// through the same client and labelled with this method's name; other request values throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override IJob ChangeState(VirtualMachineRequest requestType)
        {
            switch (requestType)
            {
                case VirtualMachineRequest.ResumeOrTurnOn:
                    return _apiClient.StartVmAsync(Urn)
                        .GetResult()
                        .AsJob(_apiClient, nameof(ChangeState));
                case VirtualMachineRequest.Stop:
                    return _apiClient.StopVmAsync(Urn, false)
                        .GetResult()
                        .AsJob(_apiClient, nameof(ChangeState));
                case VirtualMachineRequest.RestartWithTimeout:
                    return _apiClient.RestartVmAsync(Urn, false)
                        .GetResult()
                        .AsJob(_apiClient, nameof(ChangeState));
                // Sleep and pause both become the single hibernate call, whose "hibernated" status
                // State maps back to SleepingOrSaved.
                case VirtualMachineRequest.SleepOrSave:
                case VirtualMachineRequest.PauseOrSuspend:
                    return _apiClient.HibernateVmAsync(Urn)
                        .GetResult()
                        .AsJob(_apiClient, nameof(ChangeState));
                default:
                    throw new ArgumentOutOfRangeException(nameof(requestType), requestType, null);
            }
        }

        public IJob Delete()
        {
            return _apiClient.DeleteVirtualMachineAsync(Urn)
                .GetResult()
                .AsJob(_apiClient, nameof(Delete));
        }

        private VmInfoDto RequestVmInfo()
        {
            return _apiClient.GetVirtualMachineAsync(Urn).GetResult();
        }

        private IEnumerable<INetworkAdapter> GetNetworkAdapters()
        {
            // Pairs each NIC's MAC with an FcVirtualNetwork built from its looked-up port group;
            // on a failed lookup, the handler logs a warning naming that NIC's port group URN.
            return RequestVmInfo().VmConfig.Nics.SelectNoThrow(nicInfoDto =>
            {
                PortGroupUrn portGroupUrn = nicInfoDto.PortGroupUrn;
                var portGroupInfo = _apiClient.GetPortGroupAsync(portGroupUrn).GetResult();
                var nwAdapter = new NetworkAdapter(new FcVirtualNetwork(portGroupInfo), nicInfoDto.Mac);
                return nwAdapter;
            }, (nicInfoDto, ex) => { _logger.Warn(ex, $"Failed to get port group with urn: {nicInfoDto.PortGroupUrn}"); });
        }
    }
}
