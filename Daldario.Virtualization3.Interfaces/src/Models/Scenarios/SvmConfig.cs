/*
 * One SVM to handle: its settings and where to deploy it.
 */
using Daldario.Virtualization3.Interfaces.Models.Settings;

namespace Daldario.Virtualization3.Interfaces.Models.Scenarios;

public class SvmConfig
{
    public SvmSettings SvmSettings { get; set; }

    public SvmDeploymentInfo DeploymentInfo { get; set; }
}
