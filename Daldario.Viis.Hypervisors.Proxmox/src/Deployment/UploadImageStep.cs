/*
 * Deployment step that copies the local virtual machine image into the root directory of the
 * Proxmox deployment session, keeping its file name. Run returns a job that streams the file,
 * reports progress, responds to cancellation and blocks until the upload completes. When the job
 * finishes, UploadedImagePath holds the remote path that later steps read.
 */
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading;
using System;
using System.IO;
using IDeploymentToken = Daldario.Viis.Hypervisors.Core.IDeploymentToken;

namespace Daldario.Viis.Hypervisors.Proxmox.Deployment
{
    public class UploadImageStep : IDeployStep
    {
        public string Name => GetType().Name;

        /// <summary>
        /// Set only at the end of the job, after the upload has completed and no cancellation was
        /// requested.
        /// </summary>
        public UnixPath UploadedImagePath { get; private set; }
        private readonly Func<ProxmoxDeploymentSession> _getDeploymentSession;

        private readonly IComponentLogger _logger;

        public UploadImageStep(
            Func<ProxmoxDeploymentSession> getDeploymentSession, IComponentLogger parentComponentLogger)
        {
            _getDeploymentSession = getDeploymentSession;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public IJob Run(SettingsManagement.ISettingsProvider settingsProvider)
        {
            const int chunkSize = 500;

            var imageUploadingSettings = settingsProvider.GetSettings<ImageUploadingSettings>();
            // The session is fetched when Run is called, not when the job body executes, so the
            // initialize step must already have run.
            var deploymentSession = _getDeploymentSession();

            return
                TaskJob.StartNew("Proxmox image uploading", (progressToken, cancellationToken) =>
                {
                    var uploadingTask =
                        DataUploader.Upload(
                                () => new FileStream(
                                    imageUploadingSettings.ImagePath, FileMode.Open, FileAccess.Read),
                                UnixPath.Combine(deploymentSession.SessionRootDirectory,
                                    Path.GetFileName(imageUploadingSettings.ImagePath)),
                                deploymentSession, false)
                            .SendProgressTo(progressToken, chunkSize)
                            .HandleCancellationRequestFrom(cancellationToken, chunkSize)
                            .WaitCompletion()
                            .LogAndThrowIfFailed(_logger);

                    // Checked again after the upload so that a cancellation requested near the end
                    // still stops the step before the path is recorded.
                    cancellationToken.PerformCancellationIfRequested();

                    UploadedImagePath = (UnixPath)uploadingTask.Result;
                }, _logger);
        }

        public bool TreatErrorAsWarning => false;
    }
}
