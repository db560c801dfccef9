using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment.Tasks;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Proxmox.Deployment.Extensions;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox.Deployment
{
    /// <summary>
    ///     The implementation of the deployment step to decompress an svm image.
    /// </summary>
    public class DecompressSvmImageStep : IDeployStep
    {
        private readonly Func<UnixPath> _getCompressedImagePath;
        private readonly Func<ProxmoxVirtualMachine> _getVirtualMachine;
        private readonly Func<ProxmoxDeploymentSession> _getDeploymentSession;
        private readonly IComponentLogger _logger;

        /// <summary>
        ///     <see cref="DecompressSvmImageStep" /> constructor.
        /// </summary>
        /// <param name="getCompressedImagePath">The method to get the path to the zip-archive containing the svm image.</param>
        /// <param name="getVirtualMachine">The method to get a virtual machine for the svm.</param>
        /// <param name="getDeploymentSession">The method to get a working session with a remote machine.</param>
        /// <param name="parentComponentLogger">The logger.</param>
        public DecompressSvmImageStep(
            Func<UnixPath> getCompressedImagePath,
            Func<ProxmoxVirtualMachine> getVirtualMachine,
            Func<ProxmoxDeploymentSession> getDeploymentSession,
            IComponentLogger parentComponentLogger
        )
        {
            _getCompressedImagePath = getCompressedImagePath;
            _getVirtualMachine = getVirtualMachine;
            _getDeploymentSession = getDeploymentSession;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        /// <summary>
        ///     Path to the file containing the decompressed svm image.
        /// </summary>
        public UnixPath DecompressedImageFilePath { get; private set; }

        /// <inheritdoc />
        public string Name => GetType().Name;

        /// <inheritdoc />
        public IJob Run(ISettingsProvider settingsProvider)
        {
            return TaskJob.StartNew(
                "Decompress image step",
                (progressToken, cancellationToken) =>
                {
                    var proxmoxDeploymentSession = _getDeploymentSession.Invoke();
                    var svmHardDisk = _getVirtualMachine.Invoke();

                    // Resolves the volume name from the machine's virtio0 entry into a path on the
                    // host, so the image is written straight onto the machine's disk.
                    var imageLvmPath = proxmoxDeploymentSession.GetLvmDiskPath(
                        GetVirtualMachineDiskName(svmHardDisk)
                    );

                    // The session getter is invoked a second time here, so it must keep returning
                    // the same session.
                    new ImageDecompressionTask(
                            _getCompressedImagePath.Invoke(),
                            imageLvmPath,
                            _getDeploymentSession.Invoke(),
                            _logger
                        ).Run<DecompressGzScript>(isLvmStorage: true)
                        .SendProgressTo(progressToken)
                        .HandleCancellationRequestFrom(cancellationToken)
                        .WaitCompletion()
                        .LogAndThrowIfFailed(_logger);

                    // Cancellation is checked again after decompression, so the path is not
                    // published when the job was cancelled.
                    cancellationToken.PerformCancellationIfRequested();
                    // DecompressedImageFilePath is set only on success and stays null otherwise.
                    DecompressedImageFilePath = imageLvmPath;
                    _logger.Info($"Image has been decompressed: {DecompressedImageFilePath}");
                },
                _logger
            );
        }

        /// <inheritdoc />
        public bool TreatErrorAsWarning => false;

        /// <summary>
        /// Gets virtual machine disk name.
        /// </summary>
        /// <remarks>
        /// For example, where virtual machine hard disk description = "storage:vm-100-disk-0,size=12G",
        /// expected result disk name = "vm-100-disk-0"
        /// </remarks>
        /// <param name="virtualMachine">Target proxmox virtual machine.</param>
        /// <returns>The name of virtual machine disk.</returns>
        private static string GetVirtualMachineDiskName(ProxmoxVirtualMachine virtualMachine)
        {
            // The volume name lies between the first ':' and the first ','. For
            // "storage:vm-100-disk-0,size=12G", beginning=7 and end=21, so Substring(8, 13) gives
            // "vm-100-disk-0".
            var virtualMachineHardDiskInfo = virtualMachine.GetHardDiskInfo();
            var beginning = virtualMachineHardDiskInfo.IndexOf(':');
            var end = virtualMachineHardDiskInfo.IndexOf(',');
            // If either ':' or ',' is missing, or the first ',' comes before the first ':', the
            // length goes negative and Substring throws.
            return virtualMachineHardDiskInfo.Substring(beginning + 1, end - beginning - 1);
        }
    }
}
