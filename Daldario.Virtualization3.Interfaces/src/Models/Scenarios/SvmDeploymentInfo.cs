/*
 * Where and how one SVM is deployed. Settings is typed by its abstract base; here
 * CommonDeploymentSettings and OpenStackDeploymentSettings derive from it.
 */
using Daldario.Virtualization3.Interfaces.Models.Settings;

namespace Daldario.Virtualization3.Interfaces.Models.Scenarios;

public class SvmDeploymentInfo
{
    public SvmDeploymentLocationType DeploymentLocationType { get; set; }

    public SvmDeploymentTarget DeploymentTarget { get; set; }

    public DeploymentSettingsBase Settings { get; set; }
}
