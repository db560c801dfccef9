/*
 * Rollback step that removes a defined SVM domain by running UndefineDomainScript with the stored
 * domain name through the deployment session.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Libvirt.Deployment.Rollback;

public class UndefineSvmDomainStep : IDeployStep
{
    private readonly string _svmDomainName;
    private readonly LibvirtDeploymentSession _deploymentSession;

    public UndefineSvmDomainStep(string svmDomainName, LibvirtDeploymentSession kvmDeploymentSession)
    {
        _svmDomainName = svmDomainName;
        _deploymentSession = kvmDeploymentSession;
    }

    public IJob Run(ISettingsProvider settingsProvider)
    {
        return TaskJob.StartNew("Undefine SVM domain", (progressToken, cancellationToken) =>
        {
            // Unlike DeleteSvmImageStep, no existence check comes before the script; the name is
            // passed as given at construction.
            _deploymentSession.RunScript<UndefineDomainScript>(_svmDomainName);
        });
    }

    public string Name => GetType().Name;
    public bool TreatErrorAsWarning => false;
}
