/*
 * v3 cluster entity binding the shared base to ClusterStatusDto.
 */
namespace Daldario.Virtualization.Nutanix.Models
{
    public class ClusterInfoDtoV3 : EntityDtoBaseV3<ClusterStatusDto>
    {
    }
}
