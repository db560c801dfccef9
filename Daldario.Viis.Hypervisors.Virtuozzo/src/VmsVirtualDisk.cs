using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Virtuozzo.Models;

namespace Daldario.Viis.Hypervisors.Virtuozzo
{
    /// <summary>
    /// The storage cluster of a node; its name serves as both Id and Name.
    /// </summary>
    public class VmsVirtualDisk : IVirtualDisk
    {
        public VmsVirtualDisk(VstorageClusterInfoDto vstorageClusterInfo)
        {
            Id = vstorageClusterInfo.Stats.Cluster.ClusterName;
            Name = Id;
            FreeSpace = vstorageClusterInfo.Stats.Cluster.Space.Allocatable ?? 0;
        }

        public string Id { get; }

        public string Name { get; }

        public long FreeSpace { get; }

        public bool CanHostSvm(Version versionOfNewSvm) => true;
    }
}
