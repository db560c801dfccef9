/*
 * Looks up each storage record's type string in a fixed table and yields a ProxmoxStorage for each
 * match. The results are produced lazily, as the caller enumerates them: nothing is read or logged
 * before enumeration starts, and enumerating twice repeats the warnings.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox.Storage
{
    /// <summary>
    /// Turns the node's storage list into virtual disks; a storage of a type not in
    /// <see cref="StorageType"/> is logged and left out.
    /// </summary>
    public static class StorageFactory
    {
        /// <summary>
        /// The default string comparer is case-sensitive, so "LVM" would miss and the storage would
        /// be dropped; "zfspool" and "zfs" map to two different types.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, StorageType> StorageTypes = new Dictionary<string, StorageType>
        {
            ["btrfs"] = StorageType.BtrFs,
            ["cephfs"] = StorageType.CephFs,
            ["cifs"] = StorageType.CiFs,
            ["dir"] = StorageType.Directory,
            ["glusterfs"] = StorageType.GlusterFs,
            ["iscsidirect"] = StorageType.IScsiDirect,
            ["iscsi"] = StorageType.IScsi,
            ["lvm"] = StorageType.Lvm,
            ["lvmthin"] = StorageType.LvmThin,
            ["nfs"] = StorageType.Nfs,
            ["pbs"] = StorageType.ProxmoxBackup,
            ["rbd"] = StorageType.Rbd,
            ["zfspool"] = StorageType.ZfsLocal,
            ["zfs"] = StorageType.ZfsOverScsi,
        };

        public static IEnumerable<IVirtualDisk> CreateStorages(IEnumerable<StorageModel> storageModels, IComponentLogger logger)
        {
            foreach (var storageModel in storageModels)
            {
                // A null type becomes the empty string, which has no entry, so such a storage
                // takes the warning path instead of passing a null key to TryGetValue.
                if (!StorageTypes.TryGetValue(storageModel.StorageType ?? string.Empty, out var storageType))
                {
                    logger.Warn($"Storage '{storageModel.Storage}' of unknown type '{storageModel.StorageType}' is left out");
                    continue;
                }

                // A missing available figure is counted as 0 free bytes.
                yield return new ProxmoxStorage(storageModel.Storage, storageType, storageModel.AvailableMemory ?? 0);
            }
        }
    }
}
