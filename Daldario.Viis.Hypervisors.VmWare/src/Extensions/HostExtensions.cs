/*
 * Finds the cluster that contains a host by walking parent references upward through vCenter, one
 * property query per step, until a ClusterComputeResource appears or no further parent is
 * reported.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using Common;
    using VimApi;

    public static class HostExtensions
    {
        public static Maybe<ManagedObjectReference> GetParentClusterReference(this Host host)
        {
            for (Maybe<ManagedObjectReference> parent = new Maybe<ManagedObjectReference>(host.Parent); parent.HasValue; parent = parent.Value.GetParentEntity(host.Session))
            {
                if (parent.Value.Is(VmWareObjectType.ClusterComputeResource))
                {
                    return parent;
                }
            }

            return new Maybe<ManagedObjectReference>();
        }
    }
}
