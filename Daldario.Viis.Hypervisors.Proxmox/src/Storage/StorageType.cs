/*
 * Kinds of backend a Proxmox storage can use, from directories and NFS to LVM, ZFS and Ceph.
 */
namespace Daldario.Viis.Hypervisors.Proxmox.Storage
{
    public enum StorageType {
        BtrFs,
        CephFs,
        CiFs,
        Directory,
        GlusterFs,
        IScsiDirect,
        IScsi,
        Lvm,
        LvmThin,
        Nfs,
        ProxmoxBackup,
        Rbd,
        ZfsLocal,
        ZfsOverScsi,
    }
}
