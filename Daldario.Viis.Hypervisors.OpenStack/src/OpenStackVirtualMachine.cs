/*
 * Wraps one OpenStack server, identified by its uuid, as a hypervisor-neutral virtual machine.
 * Every read of state, addresses, adapters or security groups calls the project client again, so
 * values are never cached and each access costs remote round trips. State changes and deletion run
 * as two queued jobs: one sends the request and one polls the server until the expected result
 * appears or a timeout fires. A network adapters manager built in the constructor shares the same
 * client, uuid and logger.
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
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.OpenStack.Extensions;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack
{
    public sealed class OpenStackVirtualMachine : VirtualMachineBase<OpenStackVirtualMachine>
    {
        /// <summary>
        /// The delegate passed to the base type reads the SVM version from the title. A title that
        /// does not match the SVM title regex gives an empty Maybe instead of throwing.
        /// </summary>
        public OpenStackVirtualMachine(VmDetails vmDto, IProjectClient projectClient, IComponentLogger componentLogger) :
            base(vm =>
            {
                var match = KvmDeploymentConstants.SvmTitleRegex.Match(vm.SvmTitle);

                if (!match.Success)
                {
                    return new Maybe<Version>();
                }

                return Version.Parse(match.GetValueOfGroup("version"));
            })
        {
            _projectClient = projectClient;
            _logger = componentLogger;
            _uuid = vmDto.Uuid;

            Name = vmDto.Name;
            // Missing metadata or a missing title both become an empty string, so the version
            // delegate never gets null.
            SvmTitle = vmDto.Metadata?.SvmTitle ?? string.Empty;

            NetworkAdaptersManager = new OpenStackNetworkAdaptersManager(
                _projectClient,
                _uuid,
                _logger);
        }

        public override string Name { get; }

        /// <summary>
        /// Each of these computed properties issues fresh client calls on every access, so reading
        /// one twice can return different results.
        /// </summary>
        public override VirtualMachineState State => GetState();

        public override IEnumerable<string>? IPs => GetIps();

        public override IEnumerable<INetworkAdapter>? NetworkAdapters => GetAdapters();

        public Dictionary<string, SecurityGroupDetails[]?>? NetworkIdToSecurityGroups => GetSecurityGroups();

        public string Uuid => _uuid;

        public override INetworkAdaptersManager NetworkAdaptersManager { get; }

        public string SvmTitle { get; }

        public override string Id => _uuid;

        /// <summary>
        /// Maps the neutral request to an OpenStack action and the status the server should reach.
        /// It then queues the action job before a polling job, so polling begins only after the
        /// request has been sent.
        /// </summary>
        public override IJob ChangeState(VirtualMachineRequest requestType)
        {
            _logger.Debug($"Request to change virtual machine state. VM name = '{Name}', new state = '{requestType}'");

            // Only the switch cases set the awaited status; any request outside them throws before
            // a job starts.
            var requestedState = VmStatus.Unknown;

            VirtualMachineRequestType openStackRequestType;

            switch (requestType)
            {
                case VirtualMachineRequest.PowerOn:
                    openStackRequestType = VirtualMachineRequestType.EnableRequest;
                    requestedState = VmStatus.Active;
                    break;
                case VirtualMachineRequest.PowerOff:
                    openStackRequestType = VirtualMachineRequestType.DisableRequest;
                    requestedState = VmStatus.Shutoff;
                    break;
                case VirtualMachineRequest.Suspend:
                    openStackRequestType = VirtualMachineRequestType.SuspendRequest;
                    requestedState = VmStatus.Suspended;
                    break;
                // A resumed server is active again.
                case VirtualMachineRequest.Resume:
                    openStackRequestType = VirtualMachineRequestType.ResumeRequest;
                    requestedState = VmStatus.Active;
                    break;
                // A reboot does not get its own awaited status here; the wait ends as soon as the
                // server reports Active again.
                case VirtualMachineRequest.Restart:
                    openStackRequestType = VirtualMachineRequestType.RebootRequest;
                    requestedState = VmStatus.Active;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(requestType), requestType, null);
            }

            return JobQueueProcessor.Start(new Func<IJob>[]
                {
                    () => TaskJob.StartNew(
                        "Request changing state of virtual machine",
                        (progressToken, cancellationToken) => { _projectClient.PerformVirtualMachineActionAsync(_uuid, openStackRequestType).GetResult(); }),
                    () =>
                    {
                        // Polls every 3 seconds for up to 5 minutes. An Error status ends the wait
                        // at once with an exception rather than waiting out the timeout.
                        return WaitForConditionJob.Start(
                                "Wait for virtual machine state change",
                                () =>
                                {
                                    var vmDetailsDto = _projectClient.GetVmAsync(_uuid).GetResult();

                                    if (vmDetailsDto.Status == VmStatus.Error)
                                    {
                                        throw new Exception($"Failed to perform {requestType} on vm {_uuid}");
                                    }

                                    return vmDetailsDto.Status == requestedState;
                                },
                                () => new TimeoutException(),
                                TimeSpan.FromMinutes(5),
                                TimeSpan.FromSeconds(3));
                    }
                },
                _logger,
                optionalName: Name);
        }

        /// <summary>
        /// Deletes the server and then its ports, then waits up to one minute, polling every 5
        /// seconds, until the uuid no longer appears in the project's server list.
        /// </summary>
        public IJob Delete()
        {
            return JobQueueProcessor.Start(new Func<IJob>[] {
                () => TaskJob.StartNew(
                    "Request deletion of virtual machine",
                    (progressToken, cancellationToken) =>
                    {
                        // The port list is read before the server is deleted, while the ports are
                        // still listed under this server's uuid.
                        var portsDtos = _projectClient.GetPortInterfacesAsync(_uuid).GetResult();

                        _projectClient.DeleteVirtualMachineAsync(_uuid).GetResult();

                        foreach (var port in portsDtos)
                        {
                            try
                            {
                                _projectClient.DeletePortAsync(port.PortId).GetResult();
                            }
                            catch (Exception ex)
                            {
                                // A port that cannot be deleted is logged and skipped, so the
                                // remaining ports are still attempted.
                                _logger.Info(ex, $"Delete port {port.PortId} for vm {_uuid} failed");
                            }
                        }
                    }),
                () =>
                {
                    return WaitForConditionJob.Start(
                        "Wait for vm deletion",
                        () =>
                        {
                            try
                            {
                                var projectVmDetailsDtos = _projectClient.GetVmsAsync().GetResult();

                                // Uuids are compared without regard to case, so a listing that
                                // differs only in letter case still counts as the same server.
                                return projectVmDetailsDtos.Any(vm =>
                                    string.Equals(vm.Uuid, _uuid, StringComparison.OrdinalIgnoreCase)) == false;
                            }
                            catch (Exception ex)
                            {
                                _logger.Warn(ex, "Cannot get vm list to check that VM was deleted");
                                // A failed listing counts as success, so the wait ends instead of
                                // retrying until the timeout.
                                return true;
                            }
                        },
                        () => new TimeoutException(),
                        TimeSpan.FromMinutes(1),
                        TimeSpan.FromSeconds(5));
                }
            },
                _logger,
                optionalName: Name);
        }

        /// <summary>
        /// Returns an empty sequence when the machine is not powered on and null when the server
        /// reports no address map. Otherwise it returns the distinct IPv4 addresses across all
        /// networks, so an address listed on two networks appears once.
        /// </summary>
        private IEnumerable<string>? GetIps()
        {
            if (State != VirtualMachineState.PowerOn)
            {
                _logger.Info("Virtual machine is not running. Current state is " + State);
                return Enumerable.Empty<string>();
            }
            var vmDto = _projectClient.GetVmAsync(_uuid).GetResult();

            if (vmDto.Addresses == null)
            {
                return null;
            }

            var addresses = vmDto.Addresses.SelectMany(x => x.Value);

            return addresses?.Where(x => x.Version == 4).Select(x => x.Ip).Distinct();
        }

        /// <summary>
        /// Pairs each port interface with the project network whose id matches, ignoring case, and
        /// builds an adapter from that network and the port's MAC address. A port whose network is
        /// not in the project listing is left out.
        /// </summary>
        private IEnumerable<INetworkAdapter>? GetAdapters()
        {
            var portsDtos = _projectClient.GetPortInterfacesAsync(_uuid).GetResult();
            var networksDtos = _projectClient.GetNetworksAsync().GetResult();

            var adapters = new List<NetworkAdapter>();
            var networks = networksDtos.Select(x => new OpenStackVirtualNetwork(x)).ToList();

            foreach (var portInterface in portsDtos)
            {
                var network = networks.FirstOrDefault(x =>
                    string.Equals(x.Id, portInterface.NetworkId, StringComparison.OrdinalIgnoreCase));

                if (network != null)
                {
                    adapters.Add(new NetworkAdapter(network, portInterface.MacAddress));
                }
            }

            return adapters;
        }

        private Dictionary<string, SecurityGroupDetails[]?>? GetSecurityGroups()
        {
            // All project security groups are fetched once, so each port's group ids can be
            // resolved locally instead of with one call per id.
            var securityGroups = _projectClient.GetSecurityGroupsAsync().GetResult();

            // Each port is fetched on its own; a port that fails is logged and dropped. The result
            // is keyed by network id, so two ports on the same network make ToDictionary throw. A
            // group id with no matching project group yields null from the lookup.
            return _projectClient
                .GetPortInterfacesAsync(_uuid)
                .GetResult()
                .SelectNoThrow(portInterface => _projectClient.GetPortAsync(portInterface.PortId).GetResult(),
                    (portInterface, ex) => _logger.Warn(ex, $"Failed to get port: '{portInterface.PortId}'"))
                .ToArray()
                .ToDictionary(
                    port => port.NetworkId,
                    port => port.SecurityGroupIds.SelectNonDefault(vmSecurityGroupId =>
                        securityGroups.FirstOrDefault(securityGroup =>
                            string.Equals(securityGroup.Id, vmSecurityGroupId, StringComparison.OrdinalIgnoreCase))).ToArray());
        }

        /// <summary>
        /// Maps the server's reported status to a neutral state. Statuses listed in the second
        /// group, and any other defined status, become Unknown. Only a value outside the VmStatus
        /// enum throws.
        /// </summary>
        private VirtualMachineState GetState()
        {
            var vmDto = _projectClient.GetVmAsync(_uuid).GetResult();

            switch (vmDto.Status)
            {
                case VmStatus.Shutoff:
                    return VirtualMachineState.PowerOff;

                case VmStatus.Suspended:
                    return VirtualMachineState.Suspended;

                case VmStatus.Paused:
                    return VirtualMachineState.Paused;

                case VmStatus.Active:
                    return VirtualMachineState.PowerOn;

                case VmStatus.Unknown:
                case VmStatus.Error:
                case VmStatus.Reboot:
                case VmStatus.Build:
                case VmStatus.Deleted:
                    return VirtualMachineState.Unknown;
            }

            if (Enum.IsDefined(typeof(VmStatus), vmDto.Status))
            {
                return VirtualMachineState.Unknown;
            }

            throw new ArgumentOutOfRangeException(nameof(vmDto.Status), vmDto.Status, null);
        }

        /// <summary>
        /// These fields are set once in the constructor and used by every remote call.
        /// </summary>
        private readonly string _uuid;
        private readonly IProjectClient _projectClient;
        private readonly IComponentLogger _logger;
    }
}
