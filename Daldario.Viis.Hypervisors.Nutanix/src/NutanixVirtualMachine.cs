/*
 * Represents a v2.0 VM as a VirtualMachineBase. Identity, description and network adapters are
 * fixed at construction from the supplied VM info, while State and IPs query the API on every
 * read. ChangeState sends a power-state request as a task job, then waits until State reaches the
 * requested target, running both steps in order through JobQueueProcessor. The base class receives
 * a function that reads an SVM version from the description's title pattern.
 */
using System.Text.RegularExpressions;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Exceptions;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.Nutanix.Extensions;
using Daldario.Viis.Hypervisors.Nutanix.Interfaces;
using Daldario.Viis.Hypervisors.Nutanix.Models.V20;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Nutanix;

public sealed class NutanixVirtualMachine : VirtualMachineBase<NutanixVirtualMachine>
{
    private readonly INutanixApiClient _apiClient;
    private readonly IComponentLogger _logger;

    public NutanixVirtualMachine(INutanixApiClient apiClient, VmInfoDtoV2 vmInfoDto, IEnumerable<NutanixVirtualNetwork> networks,
        IComponentLogger componentLogger)
        : base(vm =>
        {
            // The parser hands the base class a version taken from the description's version
            // group, or an empty Maybe when SvmTitleRegex does not match.
            Match match = KvmDeploymentConstants.SvmTitleRegex.Match(vm.Description);

            if (!match.Success)
            {
                return new Maybe<Version>();
            }

            // Version.Parse throws if the captured group is not a valid version string.
            Version version = Version.Parse(match.GetValueOfGroup("version"));

            return version;
        })
    {
        _apiClient = apiClient;
        _logger = componentLogger.CreateChildLogger(GetType());

        Id = vmInfoDto.Uuid;
        Name = vmInfoDto.Name;
        // A null description is stored as empty so that the version parser's regex gets a string.
        Description = vmInfoDto.Description ?? string.Empty;

        // ToDictionary throws on duplicate network ids. Each NIC's network_uuid must be among the
        // given networks, or the indexer below throws KeyNotFoundException.
        var networksByUuid = networks.ToDictionary(x => x.Id);

        // Stays null, not an empty array, when the VM info has no NIC list.
        NetworkAdapters = vmInfoDto.VmNics?.Select(x => new NetworkAdapter(networksByUuid[x.NetworkUuid])).ToArray();
        NetworkAdaptersManager = new NutanixNetworkAdaptersManager(apiClient, vmInfoDto.Uuid, _logger);
    }

    public override string Id { get; }
    public override string Name { get; }

    public override VirtualMachineState State
    {
        get
        {
            // Each read makes a fresh synchronous API call, so the power state is never cached
            // here.
            var vm = _apiClient.GetVirtualMachineV2Async(Id, false).GetResult();

            // The comparison ignores case. A null power state and the transient states listed
            // below map to Unknown.
            switch (vm.PowerState?.ToUpperInvariant())
            {
                case "ON":    return VirtualMachineState.Running;
                case "OFF":   return VirtualMachineState.PoweredOff;
                case "PAUSED": return VirtualMachineState.Paused;
                case "PAUSING": return VirtualMachineState.Pausing;
                case "RESUMING": return VirtualMachineState.Resuming;
                case "POWERING_ON": return VirtualMachineState.PoweringOn;

                case "SHUTTING_DOWN":
                case "POWERING_OFF": return VirtualMachineState.PoweringOff;

                case "SUSPENDED": return VirtualMachineState.Suspended;

                case "MIGRATING":
                case "RESETTING":
                case "SUSPENDING":
                default: return VirtualMachineState.Unknown;
            }
        }
    }

    /// <summary>
    /// Fetches NIC IPs on each read, drops NICs that have no address and removes duplicate
    /// addresses.
    /// </summary>
    public override IEnumerable<string> IPs => _apiClient.GetNicsForVmV2Async(Id)
        .GetResult()
        .Select(x => x.IpAddress)
        .Where(x => x != null)
        .Distinct()
        .ToArray();

    public override IEnumerable<INetworkAdapter> NetworkAdapters { get; }
    public override INetworkAdaptersManager NetworkAdaptersManager { get; }
    public string Description { get; }

    public override IJob ChangeState(VirtualMachineRequest requestType)
    {
        _logger.Debug($"Request to change virtual machine state. VM name = '{Name}', new state = '{requestType}'");

        string state;

        // Only three requests are supported, and any other value throws before any API call is
        // made. For example, Shutdown sends ACPI_SHUTDOWN and then waits for PoweredOff.
        switch (requestType)
        {
            case VirtualMachineRequest.RunningOrResumed: state = "ON"; break;
            case VirtualMachineRequest.Shutdown: state = "ACPI_SHUTDOWN"; break;

            case VirtualMachineRequest.Paused: state = "PAUSE"; break;

            default: throw new ArgumentOutOfRangeException(nameof(requestType), requestType, null);
        }

        // The first job sends the power request and throws if its task fails. The second job then
        // polls State until it matches the request, with a TimeoutException supplied as the
        // failure when the wait times out.
        return JobQueueProcessor.Start(new Func<IJob>[]
            {
                () => _apiClient.SetPowerStateVmV2Async(state, Id)
                    .GetResult()
                    .AsJob(_apiClient, _logger, nameof(ChangeState))
                    .LogAndThrowIfFailed(_logger),

                () => WaitForConditionJob.Start("Wait for the state to change",
                    () => requestType switch
                    {
                        VirtualMachineRequest.RunningOrResumed => State == VirtualMachineState.Running,
                        VirtualMachineRequest.Shutdown => State == VirtualMachineState.PoweredOff,
                        VirtualMachineRequest.Paused => State == VirtualMachineState.Paused,
                        _ => throw new UnexpectedEnumValueException(requestType)
                    },
                    () => new TimeoutException())
            },
            _logger);
    }

    /// <summary>
    /// Returns the deletion task as a job without waiting for it or checking whether it failed.
    /// </summary>
    public IJob Delete()
    {
        return _apiClient.DeleteVirtualMachineV2Async(Id)
            .GetResult()
            .AsJob(_apiClient, _logger, nameof(Delete));
    }
}
