/*
 * Target of one SVM: the infrastructure, the SVM ID and the location within the infrastructure.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Scenarios;

public class SvmDeploymentTarget
{
    public string InfrastructureId { get; set; }

    public string SvmId { get; set; }

    public SvmDeploymentLocation DeploymentLocation { get; set; }
}
