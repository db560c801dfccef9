using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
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

    public IJob SetAdapters(IEnumerable<INetworkAdapter> networkAdapters)
    {
        var jobFactory = networkAdapters
            .Select<INetworkAdapter, Func<IJob>>(adapter => () => _apiClient.AddNicV2Async(_vmUuid,
                    new NetworkAdapterSettings(adapter.AttachedNetwork, false, NetworkAddressingType.Dynamic, macAddress: adapter.MacAddress.ValueOrDefault))
                .GetResult()
                .AsJob(_apiClient, _logger, nameof(SetAdapters)))
            .ToArray();

        return JobQueueProcessor.Start(jobFactory, _logger, continueOnError: true, nameof(SetAdapters));
    }

    public IJob SetAdaptersWithSettings(NetworkListSettings networkListSettings) => JobQueueProcessor.Start(networkListSettings.NetworkSettingsCollection.Select<NetworkAdapterSettings, Func<IJob>>(settings => () => _apiClient.AddNicV2Async(_vmUuid, settings).GetResult().AsJob(_apiClient, _logger, nameof(SetAdaptersWithSettings))).ToArray(), _logger, continueOnError: true, nameof(SetAdaptersWithSettings));

    public IJob ClearAdapters()
    {
        var jobFactory = _apiClient.GetNicsForVmV2Async(_vmUuid).GetResult()
            .Select<Models.V20.NicInfoDtoV2, Func<IJob>>(nic => () => _apiClient.DeleteNicV2Async(_vmUuid, nic.MacAddress)
                .GetResult()
                .AsJob(_apiClient, _logger, nameof(ClearAdapters)))
            .ToArray();

        return JobQueueProcessor.Start(jobFactory, _logger, continueOnError: true, nameof(ClearAdapters));
    }
}
