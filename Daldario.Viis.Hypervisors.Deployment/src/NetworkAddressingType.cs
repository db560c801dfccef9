/*
 * Tells static adapters, which the startup-parameter step configures, apart from dynamic ones.
 */
namespace Daldario.Viis.Hypervisors.Deployment.Settings
{
    public enum NetworkAddressingType
    {
        Dynamic,
        Static
    }
}
