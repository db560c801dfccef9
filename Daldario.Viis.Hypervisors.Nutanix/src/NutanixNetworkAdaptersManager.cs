/*
 * Adds or removes a VM's NICs by turning each NIC into a deferred job and handing the batch to
 * JobQueueProcessor.Start with continueOnError set. SetAdapters and SetAdaptersWithSettings both
 * go through AddNics, which only adds NICs on top of those the VM already has; ClearAdapters is
 * the separate step that deletes them. The platform call for a NIC is made only when the queue
 * invokes that NIC's factory, not while the factory array is built.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Nutanix.Extensions;
using Daldario.Viis.Hypervisors.Nutanix.Interfaces;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Nutanix;

/// <summary>
/// Adds and removes the NICs of one VM through platform tasks, one queued job per NIC.
/// </summary>
public sealed class NutanixNetworkAdaptersManager : INetworkAdaptersManager
{
    private readonly INutanixApiClient _apiClient;
    private readonly string _vmUuid;
    private readonly IComponentLogger _logger;

    public NutanixNetworkAdaptersManager(INutanixApiClient apiClient, string vmUuid, IComponentLogger parentComponentLogger)
    {
        _apiClient = apiClient;
        _vmUuid = vmUuid;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    /// <summary>
    /// Each adapter becomes dynamic-addressing settings on its attached network, keeping the
    /// adapter's MAC address through ValueOrDefault when one is given.
    /// </summary>
    public IJob SetAdapters(IEnumerable<INetworkAdapter> networkAdapters) =>
        AddNics(networkAdapters.Select(adapter =>
            new NetworkAdapterSettings(adapter.AttachedNetwork, false, NetworkAddressingType.Dynamic, macAddress: adapter.MacAddress.ValueOrDefault)), nameof(SetAdapters));

    public IJob SetAdaptersWithSettings(NetworkListSettings networkListSettings) =>
        AddNics(networkListSettings.NetworkSettingsCollection, nameof(SetAdaptersWithSettings));

    public IJob ClearAdapters()
    {
        // The NIC list is read at once, when ClearAdapters is called; only the deletes, keyed by
        // MAC address, wait for the queue.
        var jobFactory = _apiClient.GetNicsForVmV2Async(_vmUuid).GetResult()
            .Select<Models.V20.NicInfoDtoV2, Func<IJob>>(nic => () => _apiClient.DeleteNicV2Async(_vmUuid, nic.MacAddress)
                .GetResult()
                .AsJob(_apiClient, _logger, nameof(ClearAdapters)))
            .ToArray();

        return JobQueueProcessor.Start(jobFactory, _logger, continueOnError: true, nameof(ClearAdapters));
    }

    private IJob AddNics(IEnumerable<NetworkAdapterSettings> nics, string name)
    {
        var jobFactory = nics
            .Select<NetworkAdapterSettings, Func<IJob>>(settings => () => _apiClient.AddNicV2Async(_vmUuid, settings)
                .GetResult()
                .AsJob(_apiClient, _logger, name))
            .ToArray();

        return JobQueueProcessor.Start(jobFactory, _logger, continueOnError: true, name);
    }
}
