/*
 * Environment kinds that DetectEnvironment maps the X-NTNX-ENV header onto; PrismElement is also
 * its fallback.
 */
namespace Daldario.Virtualization.Nutanix
{
    public enum NutanixEnvironmentType
    {
        PrismElement = 0,
        PrismCentral = 1
    }
}
