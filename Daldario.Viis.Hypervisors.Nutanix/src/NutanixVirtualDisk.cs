/*
 * Adapts a v2.0 storage container to IVirtualDisk by taking its uuid, name and unreserved free
 * bytes, and it accepts any SVM version for hosting.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Nutanix.Models.V20;

namespace Daldario.Viis.Hypervisors.Nutanix;

public sealed class NutanixVirtualDisk : IVirtualDisk
{
    public NutanixVirtualDisk(StorageContainerDtoV2 diskInfo)
    {
        Id = diskInfo.StorageContainerUuid;
        Name = diskInfo.Name;
        FreeSpace = global::Common.Utils.GetPositiveValueOrDefault(diskInfo.UsageStats?.UserUnreservedFree, 0L, 0L);
    }

    public string Id { get; }
    public string Name { get; }
    public long FreeSpace { get; }

    public bool CanHostSvm(Version versionOfNewSvm) => true;
}
