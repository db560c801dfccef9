/*
 * Turns a machine's adapter changes into a queue of per-device jobs. Each add or delete request
 * goes to the management service only when the queue invokes its factory, and the returned task is
 * then followed as a job before the next device. ClearAdapters reads the adapter list once, up
 * front, and queues one delete per device listed.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Virtuozzo.Extensions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Virtuozzo
{
    /// <summary>
    /// Adds and removes the network adapters of a machine one device at a time, each waiting for
    /// its task.
    /// </summary>
    public class VmsNetworkAdaptersManager : INetworkAdaptersManager
    {
        private readonly VmsApiClient _vmsClient;
        /// <summary>
        /// Supplies the VmId used in every add, list and delete call.
        /// </summary>
        private readonly VmsVirtualMachine _virtualMachine;
        private readonly IComponentLogger _logger;

        public VmsNetworkAdaptersManager(VmsApiClient vmsClient, VmsVirtualMachine virtualMachine, IComponentLogger parentComponentLogger)
        {
            _vmsClient = vmsClient;
            _virtualMachine = virtualMachine;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        /// <summary>
        /// Each adapter joins the network with the adapter's network id, keeping its MAC address
        /// when it has one.
        /// </summary>
        public IJob SetAdapters(IEnumerable<INetworkAdapter> networkAdapters)
        {
            // Select and ToArray only build the factories. The network id is parsed, and the
            // request sent, when the queue runs each one, so a non-numeric id fails inside the job
            // rather than here.
            return JobQueueProcessor.Start(
                networkAdapters.Select(networkAdapter => (Func<IJob>)(() => _vmsClient
                        .AddNetworkAdapterAsync(_virtualMachine.VmId, int.Parse(networkAdapter.AttachedNetwork.Id), networkAdapter.MacAddress.ValueOrDefault)
                        .GetResult()
                        .AsJob(_vmsClient)))
                    .ToArray(),
                _logger, false, "Add network adapters of Virtuozzo virtual machine");
        }

        public IJob ClearAdapters()
        {
            // The adapters are listed synchronously before the queue starts, so only adapters
            // present now are deleted. An empty list yields a queue with no factories.
            return JobQueueProcessor.Start(
                _vmsClient.GetNetworkAdaptersAsync(_virtualMachine.VmId).GetResult()
                    .Select(networkAdapter => (Func<IJob>)(() => _vmsClient
                        .DeleteDeviceAsync(_virtualMachine.VmId, networkAdapter.DeviceId)
                        .GetResult()
                        .AsJob(_vmsClient)))
                    .ToArray(),
                _logger, false, "Remove network adapters of Virtuozzo virtual machine");
        }
    }
}
