/*
 * Attaches an image as a hard disk to a VM, makes that disk the VM's boot device, and then sets
 * the VM's network adapters from the SVM general settings. The VM and image path come through
 * delegates, so other steps can supply them after this step is built. The three job factories
 * share the local hardDiskInfo: the first stores the disk info returned by the VMS API and the
 * second reads its DeviceIndex, so the boot job depends on the disk job having run first.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.Virtuozzo.Extensions;
using Daldario.Viis.Hypervisors.Virtuozzo.Models;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Deployment
{
    /// <summary>
    /// Add device featuring:
    /// - attach image to hard drive 
    /// - set  boot device 
    /// </summary>
    public class AddDevicesStep : IDeployStep
    {
        private readonly VmsApiClient _vmsClient;
        private readonly Func<VmsVirtualMachine> _getVm;
        private readonly Func<UnixPath> _getImagePath;
        private readonly IComponentLogger _logger;

        public AddDevicesStep(
            VmsApiClient vmsClient, 
            Func<VmsVirtualMachine> getVm, 
            Func<UnixPath> getImagePath, 
            IComponentLogger parentComponentLogger)
        {
            _vmsClient = vmsClient;
            _getVm = getVm;
            _getImagePath = getImagePath;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public string Name => GetType().Name;

        public IJob Run(ISettingsProvider settingsProvider)
        {
            var svmGeneralSettings = settingsProvider.GetSettings<Daldario.Viis.Hypervisors.Deployment.Settings.SvmGeneralSettings>();
            // The VM is resolved once, when Run is called, so the delegate must already be able to
            // produce it at that point; all three jobs then use the same instance.
            var vm = _getVm.Invoke();
            DeviceInfoDto? hardDiskInfo = null;
            return JobQueueProcessor.Start(new Func<IJob>[]
            {
                () =>
                {
                    // The image path is read only when this job runs, not when Run is called.
                    var imagePath = _getImagePath.Invoke();
                    // GetResult blocks on the async API call; the returned device info is kept in
                    // hardDiskInfo for the boot job, and AsJob turns the API outcome into the job
                    // for this stage.
                    var hardDiskCreationResult = _vmsClient.AddHardDiskAsync(vm.VmId, imagePath).GetResult();
                    hardDiskInfo = hardDiskCreationResult.Result;
                    return hardDiskCreationResult.AsJob(_vmsClient);
                },
                () =>
                {
                    // The boot chain holds one entry, the disk just attached; the null-forgiving
                    // operator relies on the first job having set hardDiskInfo.
                    BootDeviceDto[] newBootChain = { new BootDeviceDto() { Index = hardDiskInfo!.DeviceIndex, Type = "HARD_DISK" } };
                    var bootSetResult = _vmsClient.SetBootDevicesAsync(vm.VmId, newBootChain).GetResult();
                    return bootSetResult.AsJob(_vmsClient);
                },
                () =>
                {
                    // Builds one adapter per entry in SvmNetworks; Select is lazy, so the adapters
                    // are created when SetAdapters enumerates them.
                    var networkAdapters = svmGeneralSettings.SvmNetworks.Select(virtualNetwork => new NetworkAdapter(virtualNetwork));
                    return vm.NetworkAdaptersManager.SetAdapters(networkAdapters);
                }
            }, _logger, false, Name);
        }
        
        public bool TreatErrorAsWarning => false;
    }
}
