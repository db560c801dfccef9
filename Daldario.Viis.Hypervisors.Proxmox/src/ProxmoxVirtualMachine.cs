/*
 * Represents one Proxmox virtual machine by id and name and reads all live data through
 * IProxmoxApiClient on each access, with no caching. The base class receives a version reader that
 * matches SvmTitleRegex against the machine's description and parses the "version" group. State
 * combines Proxmox's status with QEMU's status, and ChangeState maps requests to start, stop and
 * pause calls inside a started TaskJob. New network adapters are added under the first unused netN
 * name, and ProxmoxVirtualMachineNetworksManager calls back into AddNetwork and
 * ClearNetworkAdapters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Proxmox.Extensions;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox
{
    /// <summary>
    /// A Proxmox's implementation of the virtual machine.
    /// </summary>
    public class ProxmoxVirtualMachine : VirtualMachineBase<ProxmoxVirtualMachine>
    {
        private const int FiveMinutes = 5;

        private const int OneSecond = 1;

        private readonly IProxmoxApiClient _proxmoxClient;

        /// <summary>
        /// Created in the constructor with this instance, so its jobs call AddNetwork and
        /// ClearNetworkAdapters on this machine.
        /// </summary>
        private readonly ProxmoxVirtualMachineNetworksManager _networkAdaptersManager;

        private readonly IComponentLogger _logger;

        /// <summary>
        /// Initializes the new instance of the proxmox's virtual machine.
        /// </summary>
        /// <param name="id">Virtual machine's id.</param>
        /// <param name="name">Virtual machine's name.</param>
        /// <param name="proxmoxClient">Connected Proxmox client.</param>
        /// <param name="parentComponentLogger">The logger.</param>
        public ProxmoxVirtualMachine(string id, string name, IProxmoxApiClient proxmoxClient, IComponentLogger parentComponentLogger)
            : base(
                vm =>
                {
                    // Metadata turns a missing description into an empty string, so a machine
                    // without one simply fails to match and yields an empty Maybe.
                    var match = KvmDeploymentConstants.SvmTitleRegex.Match(vm.Metadata);

                    if (!match.Success)
                    {
                        return new Maybe<Version>();
                    }

                    // Version.Parse throws FormatException if the captured group text is not a
                    // valid version. Otherwise the Version becomes a Maybe<Version>.
                    return Version.Parse(match.GetValueOfGroup("version"));
                }
            )
        {
            Name = name;
            _proxmoxClient = proxmoxClient;
            // The child logger is keyed by the runtime type, so a derived class logs under its own
            // type.
            _logger = parentComponentLogger.CreateChildLogger(GetType());
            _networkAdaptersManager = new ProxmoxVirtualMachineNetworksManager(this);
            Id = id;
        }

        /// <inheritdoc />
        public override string Id { get; }

        /// <inheritdoc />
        public override string Name { get; }

        /// <inheritdoc />
        public override VirtualMachineState State
        {
            get
            {
                // Every read of State makes a fresh API call, so two reads can return different
                // states.
                var virtualMachineStatus = _proxmoxClient.GetVirtualMachineStatus(Id);

                return ConvertToVirtualMachineState(virtualMachineStatus.QemuStatus, virtualMachineStatus.Status);
            }
        }

        /// <inheritdoc />
        public override IJob ChangeState(VirtualMachineRequest requestType)
        {
            _logger.Debug($"Request to change the state of SVM '{Name}'. Request type is '{requestType}'.");

            // A Run request on a machine that is already running returns a CompletedJob with no
            // API call. Every other combination, such as PowerOff on a stopped machine, still
            // reaches the API.
            if (this.IsRunning() && requestType == VirtualMachineRequest.Run)
            {
                return new CompletedJob();
            }

            // The lambda ignores the progress and cancellation tokens. An unsupported request
            // throws inside the job, not from ChangeState.
            Action<ProgressToken, JobCancellationToken> actionToPerform = (_, __) => ChangeVirtualMachineState(requestType);

            // The job is started before it is returned.
            return new TaskJob("Change virtual machines's state", actionToPerform, _logger).Start();
        }

        /// <inheritdoc />
        public override IEnumerable<string> IPs => _proxmoxClient.GetNetworkInterfaces(Id)
            .Where(x => x.IpAddresses != null)
            .SelectMany(x => x.IpAddresses!)
            .Select(x => x.IpAddress)
            .Where(ipAddress => IPAddress.TryParse(ipAddress, out var x) && x.AddressFamily == AddressFamily.InterNetwork && !x.Equals(IPAddress.Loopback));

        /// <inheritdoc />
        public override IEnumerable<INetworkAdapter> NetworkAdapters => RemoteVirtualMachineManager.GetNetworkAdapters(Id, _proxmoxClient);

        /// <inheritdoc />
        public override INetworkAdaptersManager NetworkAdaptersManager => _networkAdaptersManager;

        /// <summary>
        /// Add virtual network.
        /// </summary>
        /// <param name="virtualNetwork">Virtual network.</param>
        public void AddNetwork(IVirtualNetwork virtualNetwork)
        {
            // Collects the adapter names already on the machine so the new adapter gets the first
            // free netN. This overload passes an empty string as the MAC argument.
            var usedNetworkNames = new HashSet<string>(RemoteVirtualMachineManager.GetNetworkAdapterNames(Id, _proxmoxClient));
            _proxmoxClient.AddNetwork(Id, FindUniqueNetworkName(usedNetworkNames), virtualNetwork.Name, string.Empty);
        }

        /// <summary>
        /// Add network adapter.
        /// </summary>
        /// <param name="networkAdapter">Network adapter.</param>
        public void AddNetwork(INetworkAdapter networkAdapter)
        {
            var usedNetworkNames = new HashSet<string>(RemoteVirtualMachineManager.GetNetworkAdapterNames(Id, _proxmoxClient));
            // Same naming as the overload above, but it passes the adapter's attached network name
            // and its MAC converted to a string.
            _proxmoxClient.AddNetwork(Id, FindUniqueNetworkName(usedNetworkNames), networkAdapter.AttachedNetwork.Name, (string)networkAdapter.MacAddress);
        }

        /// <summary>
        /// Removes virtual machine.
        /// </summary>
        public void Delete()
        {
            _proxmoxClient.DeleteVirtualMachine(Id);
        }

        /// <summary>
        /// Removes network adapters.
        /// </summary>
        public void ClearNetworkAdapters()
        {
            // Reads the current adapter names and deletes all of them in one API call.
            _proxmoxClient.DeleteNetworks(Id, RemoteVirtualMachineManager.GetNetworkAdapterNames(Id, _proxmoxClient));
        }

        /// <summary>
        /// Gets the hard disk info.
        /// </summary>
        /// <returns>Disk info as a string.</returns>
        public string GetHardDiskInfo()
        {
            // A null HardDisk value becomes an empty string, so callers never receive null.
            return _proxmoxClient.GetVirtualMachineConfig(Id).HardDisk ?? string.Empty;
        }

        /// <summary>
        /// Fetches the configuration on every access, and a null description becomes an empty
        /// string.
        /// </summary>
        private string Metadata => _proxmoxClient.GetVirtualMachineConfig(Id).Description ?? string.Empty;

        private void ChangeVirtualMachineState(VirtualMachineRequest changeStateRequest)
        {
            switch (changeStateRequest)
            {
                case VirtualMachineRequest.Run:
                    _proxmoxClient.StartVirtualMachine(Id);
                    return;
                case VirtualMachineRequest.PowerOff:
                    _proxmoxClient.StopVirtualMachine(Id);
                    return;
                // Restart is two separate API calls, stop and then start. If the stop call throws,
                // the start call is never made.
                case VirtualMachineRequest.Restart:
                    _proxmoxClient.StopVirtualMachine(Id);
                    _proxmoxClient.StartVirtualMachine(Id);
                    return;
                // SaveAndContinue and UpdateAndContinue both just pause the machine.
                case VirtualMachineRequest.SaveAndContinue:
                case VirtualMachineRequest.UpdateAndContinue:
                    _proxmoxClient.PauseVirtualMachine(Id);
                    return;
                // Any other request value throws NotSupportedException, and that exception
                // surfaces inside the job started by ChangeState.
                default:
                    throw new NotSupportedException($"The request '{changeStateRequest}' is not supported.");
            }
        }

        private static VirtualMachineState ConvertToVirtualMachineState(string qemuStatus, string virtualMachineStatus)
        {
            // Proxmox's own "stopped" status takes priority over whatever QEMU reports.
            if (virtualMachineStatus == "stopped")
            {
                return VirtualMachineState.PoweredOff;
            }

            // When the status is not "stopped" and QEMU reports nothing, the machine counts as
            // running. For example, ("", "running") gives Running.
            if (string.IsNullOrEmpty(qemuStatus))
            {
                return VirtualMachineState.Running;
            }

            // Examples: ("paused", "running") gives SaveState, ("running", "running") gives
            // Running, and any unlisted QEMU value such as ("foo", "running") gives Unknown.
            switch (qemuStatus)
            {
                case "paused":
                case "prelaunch":
                    return VirtualMachineState.SaveState;
                case "running":
                    return VirtualMachineState.Running;
                case "stopped":
                    return VirtualMachineState.PoweredOff;
                default:
                    return VirtualMachineState.Unknown;
            }
        }

        private static string FindUniqueNetworkName(ICollection<string> usedNetworkNames)
        {
            var networkNameTemplate = "net{0}";

            var networkNameIndex = 0;
            // Linear scan from index 0. For example, used names {net0, net1, net3} make the loop
            // stop at 2 and return net2, and an empty set returns net0.
            while (usedNetworkNames.Contains(string.Format(networkNameTemplate, networkNameIndex)))
            {
                networkNameIndex++;
            }

            return string.Format(networkNameTemplate, networkNameIndex);
        }
    }
}
