using Daldario.Viis.Hypervisors.Core;

namespace Daldario.Viis.Hypervisors.Proxmox.Storage
{
    /// <summary>
    /// A storage of the Proxmox node; its name serves as both Id and Name.
    /// </summary>
    public class ProxmoxStorage : IVirtualDisk
    {
        public ProxmoxStorage(string name, StorageType storageType, long freeSpace)
        {
            Id = name;
            Name = name;
            StorageType = storageType;
            FreeSpace = freeSpace;
        }

        public string Id { get; }

        public string Name { get; }

        public StorageType StorageType { get; }

        public long FreeSpace { get; }

        /// <summary>
        /// The image is written onto the machine's disk as an LVM device, so only LVM storages
        /// serve.
        /// </summary>
        public bool CanHostSvm(Version versionOfNewSvm) => StorageType is StorageType.Lvm or StorageType.LvmThin;
    }
}
