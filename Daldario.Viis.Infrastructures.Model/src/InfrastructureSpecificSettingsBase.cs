/*
 * Abstract base for per-platform settings; the protected constructor allows only subclasses such
 * as OpenStackSpecificSettings.
 */
namespace Daldario.Viis.Infrastructures.Model
{
    public abstract class InfrastructureSpecificSettingsBase
    {
        protected InfrastructureSpecificSettingsBase()
        { }
    }
}
