/*
 * Distinguishes Prism Element from Prism Central environments.
 */
namespace Daldario.Viis.Hypervisors.Nutanix;

public enum NutanixEnvironmentType
{
    PrismElement,
    PrismCentral
}
