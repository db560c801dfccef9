/*
 * Prepares the uploaded, gzip-compressed SVM image on the host's destination storage pool. Inside
 * a started job, the step first gets the session and compressed path from earlier steps. It then
 * picks a target: a new logical volume for an LVM pool, otherwise a free file name in the pool's
 * root directory. It registers a rollback that deletes that target, runs the decompression and
 * refreshes the pool. The resulting path is published through DecompressedImageFilePath for later
 * steps.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment.Tasks;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using Daldario.Viis.Hypervisors.Libvirt.Storage;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Libvirt.Deployment;

public class DecompressSvmImageStep : IDeployStep
{
    private readonly Func<UnixPath> _getCompressedImagePath;
    private readonly Func<LibvirtDeploymentSession> _getDeploymentSession;
    /// <summary>
    /// Receives the path this step writes to, so the deployment can delete it during rollback.
    /// </summary>
    private readonly Action<Rollback.DeleteSvmImageStep> _registerRollbackStep;
    private readonly IComponentLogger _logger;

    public DecompressSvmImageStep(Func<UnixPath> getCompressedImagePath, Func<LibvirtDeploymentSession> getDeploymentSession, Action<Rollback.DeleteSvmImageStep> registerRollbackStep, IComponentLogger parentComponentLogger)
    {
        _getCompressedImagePath = getCompressedImagePath;
        _getDeploymentSession = getDeploymentSession;
        _registerRollbackStep = registerRollbackStep;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    public IJob Run(ISettingsProvider settingsProvider)
    {
        return TaskJob.StartNew("Decompress image step", (progressToken, cancellationToken) =>
        {
            // The getters are called inside the job, not in the constructor, because earlier steps
            // fill their properties only once they have run.
            var deploymentSession = _getDeploymentSession();
            var compressedImagePath = _getCompressedImagePath();
            var imageSize = settingsProvider.GetSettings<ImageUploadingSettings>().ImageSize;
            // The cast throws InvalidCastException if the configured destination is not a
            // LibvirtStoragePool.
            var destinationDisk = (LibvirtStoragePool)settingsProvider.GetSettings<ImageUploadingSettings>().DestinationDisk;

            UnixPath decompressedFilePath;
            var isLvmPool = destinationDisk.StoragePoolType == LibvirtStoragePoolType.LogicalVolumePool;
            if (isLvmPool)
            {
                // A new GUID on each run keeps the volume name from clashing with volumes left by
                // earlier deployments.
                var lvmVolumeName = $"ksv-svm-{Guid.NewGuid()}";
                deploymentSession.RunScript<CreateLvmVolumeScript>(destinationDisk.Name, lvmVolumeName, imageSize.ToString());
                // The new volume is addressed as a path under the pool root, so the decompression
                // writes into the volume instead of into a new file.
                decompressedFilePath = UnixPath.Combine(destinationDisk.RootPath, lvmVolumeName);
            }
            else
            {
                // Only the last extension is removed: for example, "/tmp/s/svm.qcow2.gz" gives
                // "svm.qcow2".
                var fileName = Path.GetFileNameWithoutExtension(UnixPath.GetFileName(compressedImagePath));
                decompressedFilePath = GenerateUniquePath(destinationDisk.RootPath, fileName, deploymentSession);
            }

            var imageDecompressionTask = new ImageDecompressionTask(compressedImagePath, decompressedFilePath, deploymentSession, _logger);
            // The rollback is registered before decompression starts, so a failed or cancelled run
            // still has its created volume or partial file removed.
            _registerRollbackStep(new Rollback.DeleteSvmImageStep(decompressedFilePath, deploymentSession));

            // The flag tells the script whether the target is an LVM volume. Any failure is logged
            // and thrown, which ends the job.
            imageDecompressionTask
                .Run<DecompressGzScript>(isLvmPool)
                .SendProgressTo(progressToken)
                .HandleCancellationRequestFrom(cancellationToken)
                .WaitCompletion()
                .LogAndThrowIfFailed(_logger);

            deploymentSession.RunScript<RefreshPoolScript>(destinationDisk.Name); //refresh after lvm partition creation

            // Cancellation is honoured only after the pool refresh, and DecompressedImageFilePath
            // stays null when the run is cancelled.
            cancellationToken.PerformCancellationIfRequested();

            DecompressedImageFilePath = imageDecompressionTask.DecompressedFilePath;
            _logger.Info("Image has been decompressed: " + DecompressedImageFilePath);
        }, _logger);
    }

    public string Name => GetType().Name;
    public bool TreatErrorAsWarning => false;

    public UnixPath? DecompressedImageFilePath { get; private set; }

    /// <summary>
    /// Generates unique path in specified directory path.
    /// </summary>
    /// <returns>Generated path</returns>
    private static UnixPath GenerateUniquePath(UnixPath directoryPath, string proposedFileName, ActiveKvmSessionBase activeKvmSession)
    {
        // The generator receives a predicate that accepts a candidate name only when no file of
        // that name exists in the directory on the remote host.
        var uniqueFileName = UniqueFileNameGenerator.GenerateFrom(proposedFileName, fileName => !RemoteFileSystemManager.FileExistsAt(UnixPath.Combine(directoryPath, fileName), activeKvmSession));
        return UnixPath.Combine(directoryPath, uniqueFileName);
    }
}
