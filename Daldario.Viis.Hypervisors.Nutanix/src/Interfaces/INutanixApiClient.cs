/*
 * Declares the operations a client exposes against a Nutanix cluster: listing and reading
 * clusters, hosts, networks, storage containers, images, virtual machines and NICs, plus creating,
 * deleting and changing them. Most changing calls return a TaskIdDtoV2 instead of the finished
 * result, while GetTaskV2Async and CancelTaskV2Async take a task uuid string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Nutanix.Models;
using Daldario.Viis.Hypervisors.Nutanix.Models.V20;

namespace Daldario.Viis.Hypervisors.Nutanix.Interfaces;

/// <summary>
/// Extends IDisposable, so whoever creates an implementation should dispose it after its last call.
/// </summary>
public interface INutanixApiClient : IDisposable
{
    Task<ClusterInfoDtoV3[]> GetClustersV3Async();
    /// <summary>
    /// Upload progress is reported as int values through the callback.
    /// </summary>
    Task UploadImageV08Async(Action<int> progressChangedAction, CancellationToken cancellationToken, string imageUuid, string imagePath, string storageContainerUuid);
    Task<NutanixEnvironmentType> DetectEnvironment();
    Task<VmInfoDtoV2[]> GetVirtualMachinesV2Async(bool includeVmNicConfig);
    /// <summary>
    /// The Task itself is nullable here, so a caller may get null back instead of a task and should
    /// check before awaiting.
    /// </summary>
    Task<VmInfoDtoV2>? GetVirtualMachineV2Async(string vmUuid, bool includeVmNicConfig);
    Task<TaskIdDtoV2> DeleteVirtualMachineV2Async(string uuid);
    Task<NicInfoDtoV2[]> GetNicsForVmV2Async(string vmUuid);
    Task<NetworkDtoV2[]> GetNetworksV2Async();
    Task<HostInfoDtoV2[]> GetHostsV2Async();
    Task<ImageDtoV2> GetImageV2Async(string uuid);
    Task<TaskResultDtoV2> GetTaskV2Async(string taskUuid);
    Task<StorageContainerDtoV2[]> GetStorageContainersV2Async();
    Task<object> CancelTaskV2Async(string taskUuid);
    Task<TaskIdDtoV2> CreateImageV2Async(string imageName);
    /// <summary>
    /// cloudInitUserData is nullable and may be passed as null.
    /// </summary>
    Task<TaskIdDtoV2> CreateVmV2Async(string name, Version svmVersion, long ramSizeBytes, string hostUuid, 
        NetworkListSettings networkListSettings, string? cloudInitUserData);
    Task<TaskIdDtoV2> DeleteImageV2Async(string uuid);
    Task<TaskIdDtoV2> AttachDiskToVmV2Async(string vmUuid, string imageVmDiskUuid, string storageContainerUuid);
    Task<TaskIdDtoV2> SetPowerStateVmV2Async(string powerState, string vmUuid);
    Task<TaskIdDtoV2> AddNicV2Async(string vmUuid, NetworkAdapterSettings networkAdapterSettings);
    /// <summary>
    /// The NIC to remove is identified by its MAC address, not by a uuid.
    /// </summary>
    Task<TaskIdDtoV2> DeleteNicV2Async(string vmUuid, string macAddress);
}
