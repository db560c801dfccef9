/*
 * Kind of deployment location; OpenStackProject is 0 and so the default.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Scenarios;

public enum SvmDeploymentLocationType
{
    OpenStackProject,
    Host
}
