namespace Daldario.Viis.Hypervisors.Libvirt.Storage;

/// <summary>
/// Describes a VIIS-supported libvirt storage pool technology type.
/// </summary>
public enum LibvirtStoragePoolType
{
    /// <summary>
    ///     Storage pool type can't be recognized or has unsupported type.
    /// </summary>
    Unknown = 0,
    
    /// <summary>
    ///     Pools within directories are simply a directory exposed by a hypervisor node.
    /// </summary>
    DirectoryPool,
    
    /// <summary>
    ///     Pools within LVM volume groups provide the classic LVM preallocated/thick-provisioned storage.
    /// </summary>
    LogicalVolumePool 
}
