/*
 * Manages the network cards of one FusionCompute virtual machine through FcApiClient. Each add or
 * delete call becomes a job, and the jobs run in a queue started with continueOnError set. Adding
 * wraps each card in a polling wait job, while clearing reads the machine's NIC list once and
 * queues one delete per card.
 */
using System;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.FusionCompute.Extensions;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.VIIS.Logging;
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    public class FcNetworkAdaptersManager : INetworkAdaptersManager
    {
        private readonly IComponentLogger _logger;
        private readonly FcApiClient _apiClient;
        private readonly FcVirtualMachine _virtualMachine;

        public FcNetworkAdaptersManager(FcApiClient apiClient, FcVirtualMachine virtualMachine, IComponentLogger parentComponentLogger)
        {
            _apiClient = apiClient;
            _virtualMachine = virtualMachine;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public IJob SetAdapters(IEnumerable<INetworkAdapter> networkAdapters)
        {
            // Only adapters whose attached network is an FcVirtualNetwork yield a job, and all
            // others are skipped. Each entry is a factory, so no API call happens while the array
            // is built.
            var jobFactory = networkAdapters
                .Select(networkAdapter => networkAdapter.AttachedNetwork)
                .OfType<FcVirtualNetwork>()
                .Select<FcVirtualNetwork, Func<IJob>>(networkAdapter => () => AttachAdapter(networkAdapter))
                .ToArray();

            return JobQueueProcessor.Start(jobFactory, _logger, continueOnError: true, nameof(SetAdapters));
        }

        private IJob AttachAdapter(FcVirtualNetwork attachedNetwork)
        {
            return WaitForConditionJob.Start(
                nameof(AttachAdapter),
                () =>
                {
                    // Catching every error and returning false lets the wait job poll again every
                    // 5 seconds until the 5-minute limit, when the given factory supplies a
                    // TimeoutException.
                    try
                    {
                        var addNicResult = _apiClient.AddNicAsync(_virtualMachine.Urn, attachedNetwork.PortGroupUrn).GetResult();
                        // Any exception from the add call or its completion wait lands in the
                        // catch below and counts as a failed attempt.
                        addNicResult.AsJob(_apiClient, nameof(AttachAdapter)).WaitCompletion().LogAndThrowIfFailed(_logger);
                        return true;
                    }
                    catch (Exception exception)
                    {
                        _logger.Error(exception, "Failed to add NIC");
                        return false;
                    }
                },
                () => new TimeoutException(),
                timeout: TimeSpan.FromMinutes(5),
                pollInterval: TimeSpan.FromSeconds(5));
        }

        public IJob ClearAdapters()
        {
            // The NIC list is read once when ClearAdapters is called, not when each delete runs; a
            // machine with no NICs yields an empty queue.
            var virtualMachineInfo = _apiClient.GetVirtualMachineAsync(_virtualMachine.Urn).GetResult();

            var jobFactory = virtualMachineInfo.VmConfig.Nics
                .Select<NicInfoDto, Func<IJob>>(networkAdapterDto => () => _apiClient.DeleteNicAsync(networkAdapterDto.Urn).GetResult().AsJob(_apiClient, nameof(ClearAdapters)))
                .ToArray();

            return JobQueueProcessor.Start(jobFactory, _logger, continueOnError: true, nameof(ClearAdapters));
        }
    }
}
