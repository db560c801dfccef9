/*
 * Empty abstract base for infrastructure-specific settings DTOs; it cannot be instantiated
 * directly.
 */
namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    public abstract class InfrastructureSpecificSettingsDtoBase
    {
    }
}
