/*
 * Copies the local SVM image file into the deployment session's root directory on the host,
 * reporting progress and honouring cancellation. It then publishes the remote path for
 * DecompressSvmImageStep.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Libvirt.Deployment;

public class UploadImageStep : IDeployStep
{
    private readonly Func<LibvirtDeploymentSession> _getDeploymentSession;
    private readonly IComponentLogger _logger;

    public UploadImageStep(Func<LibvirtDeploymentSession> getDeploymentSession, IComponentLogger parentComponentLogger)
    {
        _getDeploymentSession = getDeploymentSession;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    public IJob Run(ISettingsProvider settingsProvider)
    {
        // Settings and session are resolved when Run is called, not inside the job, so the session
        // step must have completed before this step starts.
        var imageUploadingSettings = settingsProvider.GetSettings<ImageUploadingSettings>();
        var deploymentSession = _getDeploymentSession();
        return TaskJob.StartNew("Libvirt image uploading", (progressToken, cancellationToken) =>
        {
            // The stream factory opens the local file only when the uploader asks for it. The
            // remote name keeps the local file name: "/opt/img/svm.qcow2.gz" lands in the session
            // root as "svm.qcow2.gz".
            var imageUploadingJob = DataUploader.Upload(() => new FileStream(imageUploadingSettings.ImagePath, FileMode.Open, FileAccess.Read),
                UnixPath.Combine(deploymentSession.SessionRootDirectory, Path.GetFileName(imageUploadingSettings.ImagePath)),
                deploymentSession);
            imageUploadingJob
                .SendProgressTo(progressToken)
                .HandleCancellationRequestFrom(cancellationToken)
                .WaitCompletion()
                .LogAndThrowIfFailed(_logger);

            // Checked after completion, so a late cancellation still stops the step before the
            // path is published.
            cancellationToken.PerformCancellationIfRequested();

            // The job's result is cast to UnixPath and stays unpublished if the upload fails or is
            // cancelled.
            UploadedImagePath = (UnixPath)imageUploadingJob.Result!;
        }, _logger);
    }

    public string Name => GetType().Name;
    public bool TreatErrorAsWarning => false;

    public UnixPath? UploadedImagePath { get; private set; }
}
