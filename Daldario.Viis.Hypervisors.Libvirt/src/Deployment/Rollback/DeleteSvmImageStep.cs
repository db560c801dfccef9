/*
 * Rollback step that removes the SVM image created during deployment by running
 * DeleteLvmVolumeScript on its path through the session.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Libvirt.Deployment.Rollback;

public class DeleteSvmImageStep : IDeployStep
{
    private readonly UnixPath _svmImageFilePath;
    private readonly LibvirtDeploymentSession _deploymentSession;

    public DeleteSvmImageStep(UnixPath svmImageFilePath, LibvirtDeploymentSession deploymentSession)
    {
        _svmImageFilePath = svmImageFilePath;
        _deploymentSession = deploymentSession;
    }

    public string Name => GetType().Name;
    public bool TreatErrorAsWarning => false;

    public IJob Run(ISettingsProvider settingsProvider)
    {
        return TaskJob.StartNew("SVM image file deletion", (progressToken, cancellationToken) =>
        {
            // Checking first lets the rollback finish without running the script when the target
            // was never created, for example when decompression stopped early.
            if (RemoteFileSystemManager.FileExistsAt(_svmImageFilePath, _deploymentSession))
            {
                _deploymentSession.RunScript<DeleteLvmVolumeScript>(_svmImageFilePath.AsString);
            }
        });
    }
}
