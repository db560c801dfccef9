/*
 * Empty base type from which the Xen and OpenStack connection details DTOs derive.
 */
namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    public class InfrastructureConnectionDetailsBase
    {
    }
}
