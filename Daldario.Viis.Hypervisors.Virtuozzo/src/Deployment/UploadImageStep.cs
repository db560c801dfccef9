/*
 * Uploads the disk image file named in ImageUploadingSettings to the VM's private directory on the
 * host over the deployment session. The target path is built from the VM's Uuid and stored in
 * UploadedImagePath before the upload starts, so it is set even if the upload fails.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Deployment
{
    public class UploadImageStep : IDeployStep
    {
        private readonly Func<VmsDeploymentSession> _getDeploymentSession;
        private readonly Func<VmsVirtualMachine> _getVm;

        public UploadImageStep(Func<VmsDeploymentSession> getDeploymentSession, Func<VmsVirtualMachine> getVm)
        {
            _getDeploymentSession = getDeploymentSession;
            _getVm = getVm;
        }
        
        public string Name => "UploadImageStep";
        
        public UnixPath? UploadedImagePath { get; private set; }

        public bool TreatErrorAsWarning => false;

        public IJob Run(ISettingsProvider settingsProvider)
        {
            var imageUploadingSettings = settingsProvider.GetSettings<ImageUploadingSettings>();
            var deploymentSession = _getDeploymentSession.Invoke();
            var vm = _getVm.Invoke();
            // For example, for a VM Uuid the path becomes /vz/vmprivate/ followed by the Uuid in
            // Guid's default hyphenated lowercase form, then /harddisk.hdd.
            UploadedImagePath = GetImagePathForVm(vm.Uuid);

            #pragma warning disable CA2000
            // The file is opened only when DataUploader calls this factory, and the returned
            // stream belongs to that caller; CA2000, the warning about undisposed objects, is
            // suppressed because this method never disposes the stream itself.
            Stream GetFileStream() => new FileStream(imageUploadingSettings.ImagePath, FileMode.Open, FileAccess.Read);
            #pragma warning restore CA2000
            return DataUploader.Upload(GetFileStream, UploadedImagePath, deploymentSession, false);
        }
        
        private static UnixPath GetImagePathForVm(Guid vmUuid)
        {
            return new UnixPath($"/vz/vmprivate/{vmUuid.ToString()}/harddisk.hdd");
        }
    }
}
